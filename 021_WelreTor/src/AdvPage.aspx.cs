/*
 * Guards a page behind a valid session and reads one branding switch. Without a valid session, the
 * y-glad-token cookie is blanked and the user is sent to LoginPage.aspx. Otherwise, a
 * Brand_NoSignup value of "true", in any letter case, turns m_ShowAcctInfo off.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VelteZo;
using user;

namespace WelreTor
{
    public class AdvPage : WelreTor.BasePage
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsValidSession)
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            string s = GetBrandingSetting("Brand_NoSignup");
            if (!string.IsNullOrEmpty(s))
            {
                if (string.Compare(s, "true", true) == 0)
                {
                    this.m_ShowAcctInfo = false;
                }
            }

            if (Page.IsPostBack)
            {
                return;
            }
        }

        public bool m_ShowAcctInfo = true;


    }
}
