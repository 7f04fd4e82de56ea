/*
 * Shows the audit comments kept in one stored metadata record. Page_Load adjusts the master panel,
 * logs out an invalid session and, on the first request only, calls LoadMeta. LoadMeta reads the
 * record through NSClient, takes the text after a marker, splits it into tab-separated lines and
 * binds the items to CommentsReapter, reporting failures through ErrorMsg.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using user;
using System.Collections.Generic;

namespace WelreTor
{
    public partial class AuditTrace : WebAppBasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            WebAppPanel webAppPanel = Master as WebAppPanel;

            if (webAppPanel != null)
            {
                webAppPanel.style = "";
            }

            if (!IsValidSession)
            {
                Logout();
                return;
            }

            // Postbacks return here, so LoadMeta and the repeater binding run only on the first
            // request of the page.
            if (this.Page.IsPostBack == true)
                return;

            LoadMeta();
        }

        /// <summary>
        /// Repeater row type: LoadMeta fills the public fields directly, and the read-only
        /// properties expose them to data binding.
        /// </summary>
        class GAuditTraceItem
        {
            public string m_User = "";
            public string m_Comment = "";
            public string m_Time = "";

            public string User
            {
                get
                {
                    return m_User;
                }
            }

            public string Comment
            {
                get
                {
                    return m_Comment;
                }
            }

            public string Time
            {
                get
                {
                    return m_Time;
                }
            }
        }

        void LoadMeta()
        {
            user.Result result = NSClient.Storage_LoadMetaData("C06A6D99-099C-4014-967B-8D4EEFCCE860");
            if (result == null)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("AuditTrace_LoadMeta_Failed_to_load_information");
                return; 
            }

            if (result.Success == false)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("AuditTrace_LoadMeta_Failed_to_load") + result.Reason;
                return;
            }

            // Without the marker there is nothing to show, so the method returns with an empty
            // repeater and no error message.
            int index = result.Reason.IndexOf("{FD748502-901E-4A5C-B5B4-198275E8ACA6}");
            if (index == -1)
                return;

            string CommentsString = result.Reason.Substring(index);
            string OtherJunk = result.Reason.Substring(0, index);
            // Skips the 38 characters of the marker itself, so the text starts just after it.
            CommentsString = CommentsString.Substring(38);
            if (OtherJunk == null)
                OtherJunk = "";

            List<GAuditTraceItem> listItems = new List<GAuditTraceItem>();
            string[] splitComments = CommentsString.Split('\n');
            for (int i = 0; i < splitComments.Length; i++)
            {
                string[] eachItems = splitComments[i].Split('\t');
                // Each line needs user, time and comment in that order. Shorter lines, such as an
                // empty last line, are skipped and extra fields are ignored, so u1, 09:00 and ok
                // joined by tabs yield User u1, Time 09:00 and Comment ok.
                if (eachItems.Length < 3)
                    continue;

                GAuditTraceItem gAuditTraceItem = new GAuditTraceItem();
                gAuditTraceItem.m_User = eachItems[0];
                gAuditTraceItem.m_Time = eachItems[1];
                gAuditTraceItem.m_Comment = eachItems[2];

                listItems.Add(gAuditTraceItem);
            }

            CommentsReapter.DataSource = listItems;
            CommentsReapter.DataBind(); 
        }
    }
}
