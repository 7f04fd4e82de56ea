/*
 * Page_Load clears the master panel's style, logs out an invalid session, then sets m_showRight
 * from the admin flag and stores the product name in public fields for the page to use.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using user;

namespace WelreTor
{
    public class NotifyPage : BasePage
    {
        public bool m_showRight = false;
        public string m_ProductName;

        protected LinkButton LinkButton4;
        protected LinkButton LinkButton3;
        protected LinkButton LinkButton1;
        protected LinkButton LinkButton2;

        protected void Page_Load(object sender, EventArgs e)
        {
            // The style is cleared only when the master page is a WebAppPanel; any other master is
            // left unchanged.
            WebAppPanel mp = Master as WebAppPanel;
            if ( mp!=null )
            {
                mp.style = "";
            }


            if (!IsValidSession)
            {
                Logout();
                return;
            }


            m_showRight = SessionIsAdmin;

            m_ProductName = GetProductName();


            if (Page.IsPostBack)
                return;
        }
    }

}
