/*
 * Loads and saves branding settings for one setting id, chosen from the kind of session and the
 * mode query value. Page_Load fills the form once, on first load. OnContinueClick works out the
 * same id again and writes the form back on a valid submit. The hidden BrandingCluster field
 * carries the cluster choice across the postback. The three welcome templates cross the form with
 * angle brackets swapped for double square brackets, and the swap is undone before saving.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using user;

namespace WelreTor
{
    public partial class BrandingMgrPage : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Unless IsValidSession or IsValidRSession holds, the token cookie is emptied and the
            // request is sent to the login page.
            if (!IsValidSession && !IsValidRSession)
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            // On postback the form holds the posted values. Loading here would overwrite the
            // user's edits before OnContinueClick reads them.
            if (Page.IsPostBack)
                return;

            BrandingCluster.Value = "false";
            String mode = Request.QueryString["mode"];

            // When IsValidRSession holds, PageCompanyId is the id, else SessionDomainId. Mode
            // "team" then forces SessionDomainId, and mode "cluster" forces ClusterSettingId and
            // sets the flag to "true".
            if (IsValidRSession)
                BrandingObjectId.Value = PageCompanyId.ToString();
            else
                BrandingObjectId.Value = SessionDomainId;
                

            if (!String.IsNullOrEmpty(mode))
            {
                if (String.Compare(mode, "team") == 0)
                    BrandingObjectId.Value = SessionDomainId;

                if (String.Compare(mode, "cluster") == 0)
                {
                    BrandingObjectId.Value = user.Common.ClusterSettingId.ToString();
                    BrandingCluster.Value = "true";
                }
            }


            // The chosen value must be GUID text; anything else throws a FormatException here.
            Guid settingId = new Guid(BrandingObjectId.Value);
                    
            // Outside cluster mode the subdomain is looked up by the same id text. In cluster mode
            // the box stays empty, so OnContinueClick skips saving a domain.
            if (String.Compare(BrandingCluster.Value, "true") != 0)
            {
                DnsSubDomain.Text = GladBrandingMgr.GetBrandingDomain(BrandingObjectId.Value);
            }

            // The admin template shows only under IsValidRSession or in cluster mode, the same
            // test OnContinueClick applies before saving it.
            if (IsValidRSession || String.Compare(BrandingCluster.Value, "true") == 0)
            {
                WelcomeAdmin.Text = user.GladBrandingMgr.GetTemplate(settingId, Request, "welcome_admin.htm");
                // The swap keeps angle brackets out of the posted text, e.g. "<p>Hi</p>" shows as
                // "[[p]]Hi[[/p]]". OnContinueClick turns it back.
                WelcomeAdmin.Text = WelcomeAdmin.Text.Replace("<", "[[");
                WelcomeAdmin.Text = WelcomeAdmin.Text.Replace(">", "]]");
            }

            WelcomeSubUser.Text = GladBrandingMgr.GetTemplate(settingId, Request, "welcome_user.htm");
            WelcomeShare.Text = GladBrandingMgr.GetTemplate(settingId, Request, "peersharefile.htm");

            WelcomeSubUser.Text = WelcomeSubUser.Text.Replace("<", "[[");
            WelcomeSubUser.Text = WelcomeSubUser.Text.Replace(">", "]]");

            WelcomeShare.Text = WelcomeShare.Text.Replace("<", "[[");
            WelcomeShare.Text = WelcomeShare.Text.Replace(">", "]]");
                
    

            // OnContinueClick writes each of these six keys back under the same name.
            ProductName.Text = user.GladBrandingMgr.GetBrandingSettingRaw(settingId, "Brand_ProductName");
            ApplicationIconUrl.Text = user.GladBrandingMgr.GetBrandingSettingRaw(settingId, "Brand_WebAppIcon");
            DriveIconUrl.Text = user.GladBrandingMgr.GetBrandingSettingRaw(settingId, "Brand_DriveIcon");
            LoginLeftPage.Text = user.GladBrandingMgr.GetBrandingSettingRaw(settingId, "Brand_LoginLeftImage");
            LogoImage.Text = user.GladBrandingMgr.GetBrandingSettingRaw(settingId, "Brand_LogoImg");
            AboutUsUrl.Text = user.GladBrandingMgr.GetBrandingSettingRaw(settingId, "Brand_ContactLink");
        }

        protected void OnContinueClick(object sender, EventArgs e)
        {
            // Runs the page validators; an invalid form saves nothing.
            Page.Validate();
            if (!Page.IsValid)
                return;

            String mode = Request.QueryString["mode"];
            // The id is rebuilt from the session and query string, not read from the hidden
            // BrandingObjectId. With no mode, String.Compare against null is nonzero, so the
            // session choice stands.
            String objectId = IsValidRSession ? PageCompanyId.ToString() : SessionDomainId;
            if (String.Compare(mode, "team") == 0)
                objectId = SessionDomainId;
            if (String.Compare(mode, "cluster") == 0)
                objectId = user.Common.ClusterSettingId.ToString();

            Guid settingId = new Guid(objectId);

            // An empty subdomain box leaves the stored domain untouched.
            if (!String.IsNullOrEmpty(DnsSubDomain.Text))
            {
                GladBrandingMgr.AddOrUpdateBrandingDomain(settingId, DnsSubDomain.Text);
            }

            user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "Brand_ProductName", ProductName.Text);
            user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "Brand_WebAppIcon", ApplicationIconUrl.Text);
            user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "Brand_DriveIcon", DriveIconUrl.Text);
            user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "Brand_LoginLeftImage", LoginLeftPage.Text);
            user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "Brand_LogoImg", LogoImage.Text);
            user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "Brand_ContactLink", AboutUsUrl.Text);

            if (IsValidRSession || String.Compare(BrandingCluster.Value, "true") == 0)
            {
                if (!String.IsNullOrEmpty(WelcomeAdmin.Text))
                {
                    // Reverses the Page_Load swap. Text typed with a literal "[[" or "]]" is also
                    // saved as "<" or ">".
                    String replacedVal = WelcomeAdmin.Text.Replace("[[", "<");
                    replacedVal = replacedVal.Replace("]]", ">");

                    user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "welcome_admin.htm", replacedVal);
                }
            }

            // Empty template boxes are skipped, so they do not replace a stored template with
            // empty text.
            if (!String.IsNullOrEmpty(WelcomeSubUser.Text))
            {
                String replacedVal = WelcomeSubUser.Text.Replace("[[", "<");
                replacedVal = replacedVal.Replace("]]", ">");

                user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "welcome_user.htm", replacedVal);
            }

            if (!String.IsNullOrEmpty(WelcomeShare.Text))
            {
                String replacedVal = WelcomeShare.Text.Replace("[[", "<");
                replacedVal = replacedVal.Replace("]]", ">");

                user.GladBrandingMgr.AddOrUpdateBrandingSetting(settingId, "peersharefile.htm", replacedVal);
            }

        }
    }
}
