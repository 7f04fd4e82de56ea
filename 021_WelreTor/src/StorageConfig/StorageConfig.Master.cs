/*
 * Serves as the master page for the storage setup pages and reads session values from the
 * y-glad-state cookie. The cookie is decoded into a cached Hashtable on the first lookup for each
 * instance, and the two flag properties compare keys from it case-insensitively.
 */
using System;

using System.Collections;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VelteZo;
using System.Text;



namespace WelreTor.StorageConfig
{
    public class StorageConfig : System.Web.UI.MasterPage
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.WebControls.ContentPlaceHolder HeadContent;
        protected System.Web.UI.WebControls.ContentPlaceHolder StepIndicator;
        protected System.Web.UI.HtmlControls.HtmlForm Form2;
        protected System.Web.UI.WebControls.ContentPlaceHolder MainContent;

        /// <summary>
        /// Stays null until the first lookup. After that, even an absent cookie leaves an empty
        /// table, so decoding is never retried.
        /// </summary>
        private Hashtable m_Session = null;

        public void GetSessionObject()
        {
            if (m_Session != null)
                return;

            m_Session = new Hashtable();

            if (this.Request.Cookies["y-glad-state"] == null)
                return;

            // The cookie holds Base64 of UTF-8 text. Invalid Base64 makes FromBase64String throw a
            // FormatException, which is not caught here.
            byte[] outbyte = Convert.FromBase64String(this.Request.Cookies["y-glad-state"].Value);
            string outstring = System.Text.Encoding.UTF8.GetString(outbyte);

            // For example, "attach\tyes\nDisplayMode\tcompact" gives two entries. A line without
            // exactly one tab is skipped, and a repeated key makes Hashtable.Add throw.
            string[] items = outstring.Split(new char[] { '\n' });

            for (int i = 0; i < items.Length; i++)
            {
                string[] kv = items[i].Split(new char[] { '\t' });
                if (kv.Length != 2)
                    continue;

                m_Session.Add(kv[0], kv[1]);
            }
        }

        public string GetSessionValue(string name)
        {
            GetSessionObject();
            // An absent key yields null through the as cast.
            return m_Session[name] as string;
        }

        /// <summary>
        /// True only when the attach value equals "yes", ignoring case; Compact works the same way
        /// with DisplayMode and "compact".
        /// </summary>
        public bool SessionAttaching
        {
            get
            {
                string s = GetSessionValue("attach");
                if (string.IsNullOrEmpty(s))
                    return false;
                if (string.Compare(s, "yes", true) == 0)
                    return true;

                return false;
            }
        }

        public bool Compact
        {
            get
            {
                string s = GetSessionValue("DisplayMode");
                if (string.IsNullOrEmpty(s))
                    return false;
                if (string.Compare(s, "compact", true) == 0)
                    return true;

                return false;
            }
        }

        
        protected void Page_Load(object sender, EventArgs e)
        {
            string favicon = VelteZo.Utils.GetTallanorSetting("Brand_WebAppIcon");
            if (!string.IsNullOrEmpty(favicon))
            {
            }
        }
    }

}
