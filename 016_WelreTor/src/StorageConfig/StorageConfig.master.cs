/*
 * Parses the "y-glad-state" cookie into a name-to-value table on first use and answers lookups
 * from it; SessionAttaching reads the "attach" entry.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelreTor.StorageConfig
{
    public partial class StorageConfig : System.Web.UI.MasterPage
    {
        /// <summary>
        /// Null until the first lookup; after that even an empty table stops further parsing for
        /// this page instance.
        /// </summary>
        private Hashtable m_Session = null;

        public void GetSessionObject()
        {
            if (m_Session != null)
                return;

            m_Session = new Hashtable();

            if (Request.Cookies["y-glad-state"] == null)
                return;

            // The value is Base64 of UTF-8 text, one name-tab-value pair per line; lines that do
            // not split into exactly two parts are skipped, and a repeated name makes
            // Hashtable.Add throw.
            byte[] decodedBytes = Convert.FromBase64String(Request.Cookies["y-glad-state"].Value);
            string envstates = System.Text.Encoding.UTF8.GetString(decodedBytes);

            string[] states = envstates.Split('\n');

            for (int i = 0; i < states.Length; i++)
            {
                var currentstate = states[i].Split('\t');
                if (currentstate.Length != 2)
                    continue;

                m_Session.Add(currentstate[0], currentstate[1]);
            }
        }

        public string GetSessionValue(string name)
        {
            GetSessionObject();

            string sessionValue = m_Session[name] as string;

            return sessionValue;
        }

        public bool SessionAttaching
        {
            get
            {
                // Only "yes" in any letter case gives true; a missing or other value gives false.
                string attach = GetSessionValue("attach");

                if (String.IsNullOrEmpty(attach))
                    return false;
                else if (String.Compare(attach, "yes", true) == 0)
                    return true;
                else
                    return false;
            }
        }


        protected void Page_Load(object sender, EventArgs e)
        {
        }

       

    }
}
