/*
 * Serves a script page whose culture follows an organization's branding language. The organization
 * is the session's domain, or the branding object when there is no session. A non-empty
 * Brand_MacLang value sets both thread cultures and skips the base setup; otherwise the base page
 * decides. Page_Load marks the response as JavaScript.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO.IsolatedStorage;
using System.Globalization;
using System.Threading;
using user;

namespace WelreTor
{
    public class strings_mac : BasePage
    {
        protected override void InitializeCulture()
        {
            try
            {
                Guid brandOrg;

                if (String.IsNullOrEmpty(SessionDomainId))
                {
                    brandOrg = GetBrandingSettingObjectId();
                }
                else
                {
                    brandOrg = new Guid(SessionDomainId);
                }

                // An empty id skips the lookup and falls back to the base culture.
                if (brandOrg != Guid.Empty)
                {
                    string lang = ClusterSettings.GetSingleUserSetting(brandOrg, "Brand_MacLang", "branding");
                    if (!String.IsNullOrEmpty(lang))
                    {
                        // An invalid language name throws, and the empty catch falls through to
                        // the base culture.
                        Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture(lang);
                        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(lang);
                        return;
                    }
                }
            }
            catch (Exception)
            {
                
            }

            base.InitializeCulture();
        }


        protected void Page_Load(object sender, EventArgs e)
        {
            Response.ContentType = "text/javascript";
        }

    }
}
