/*
 * Fills the master page's logo, badge, product label and links from branding settings, using
 * built-in images and links when a setting is empty, and can hide the legal links. The version
 * field stays empty until Page_Load has run.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelreTor
{
    public partial class PortalMaster : MasterBase
    {
        public string copyright
        {
            get
            {
                // The year in the default text is replaced with the current year. A non-empty
                // Brand_CopyRight setting replaces the whole string, so branded text gets no year
                // substitution.
                string r1 = "2008-2017 TALLANOR, INC. ALL RIGHTS RESERVED.";
                r1 = r1.Replace("2017", System.DateTime.Now.Year + "");

                string brandCopyright = user.GladBrandingMgr.GetBrandingSetting(GetBrandingSettingObjectId(), "Brand_CopyRight");
                if (!string.IsNullOrEmpty(brandCopyright))
                    r1 = brandCopyright;

                return r1;
            }
        }

        public string version = "";

        protected void Page_Load(object sender, EventArgs e)
        {
            // Each setting below follows the same rule: a null or empty value means the built-in
            // default is used.
            string x1 = GetBrandingSetting("Brand_LogoImg");
            if (!string.IsNullOrEmpty(x1))
                LogoImage.ImageUrl = x1;
            else
                LogoImage.ImageUrl = "images/Full_Logo_Black_Glow.png";

            x1 = GetBrandingSetting("Brand_BadgeImg");
            if (!string.IsNullOrEmpty(x1))
                BadgeImage.ImageUrl = x1;
            else
                BadgeImage.ImageUrl = "images/verisign.gif";

            ProductLable.Text = GetProductName();

            x1 = GetBrandingSetting("Brand_HomePage");
            if (!string.IsNullOrEmpty(x1))
                HomeLink.NavigateUrl = x1;
            else
                HomeLink.NavigateUrl = "http://www.tallanor.com";

            x1 = GetBrandingSetting("Brand_ContactLink");
            if (!string.IsNullOrEmpty(x1))
                ContactLink.NavigateUrl = x1;
            else
                ContactLink.NavigateUrl = "http://www.tallanor.com/p/contact.htm";

            x1 = GetBrandingSetting("Brand_TermLink");
            if (!string.IsNullOrEmpty(x1))
                TermLink.NavigateUrl = x1;
            else
                TermLink.NavigateUrl = "http://www.tallanor.com/p/terms.htm";

            x1 = GetBrandingSetting("Brand_PrivacyLink");
            if (!string.IsNullOrEmpty(x1))
                PrivacyLink.NavigateUrl = x1;
            else
                PrivacyLink.NavigateUrl = "http://www.tallanor.com/p/privacy.htm";


            x1 = GetBrandingSetting("Brand_NoLegalLink");
            // The match ignores case, so "true" or "TRUE" hides the privacy and terms links, and
            // any other value leaves them visible. The home and contact links are not hidden here.
            if (!string.IsNullOrEmpty(x1) && string.Compare(x1, "True", true) == 0)
            {
                PrivacyLink.Visible = false;
                TermLink.Visible = false;
            }
            

            version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
