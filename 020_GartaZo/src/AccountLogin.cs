/*
 * Holds account credentials and an API host, and gets a session token by sending a login command
 * through the inherited ExecuteCommand. Each constructor stores the four credentials through
 * InitAcctInfo. The host is either given directly, chosen from a flavor, or left empty so that
 * ApiEndpoint falls back to the Brasavex host. SessionToken stays null until Login succeeds.
 */
using System;

namespace GartaZo
{
    public class AccountLogin : Transport
    {
        protected string appKey;
        protected string appName;
        protected string sessionToken;
        protected string userName;
        protected string password;
        protected string endpoint;

        public static readonly string Brasavex_EndPoint = "services.brasavex.com";
        public static readonly string SmartCloud_EndPoint = "services.smartcloudobjectstorage.com";

        public string SessionToken
        {
            get { return this.sessionToken; }
        }

        public string Username
        {
            get { return this.userName; }
        }

        public string AppName
        {
            get { return this.appName; }
        }

        public string ApiEndpoint
        {
            get
            {
                // A null or empty endpoint, including one set to "" later, reads as the Brasavex
                // host.
                if (string.IsNullOrEmpty(this.endpoint))
                {
                    return Brasavex_EndPoint;
                }
                else
                    return this.endpoint;
            }
            set
            {
                this.endpoint = value;
            }
        }

        internal AccountLogin(string appKey, string userName, string appName, string password)
        {
            InitAcctInfo(appKey, userName, appName, password);
       }

        internal AccountLogin(string appKey, string userName, string appName, string password, string endpoint)
        {
            InitAcctInfo(appKey, userName, appName, password);
            this.endpoint = endpoint;
       }

        internal AccountLogin(string appKey, string userName, string appName, string password, BrasavexFlavor flavor)
        {
            InitAcctInfo(appKey, userName, appName, password);
            // A flavor matching neither branch leaves endpoint null, so ApiEndpoint still reports
            // the Brasavex host.
            if (flavor == BrasavexFlavor.Brasavex)
            {
                this.endpoint = Brasavex_EndPoint;
            }
            if (flavor == BrasavexFlavor.SmartCloud)
            {
                this.endpoint = SmartCloud_EndPoint;
            }
        }

        private void InitAcctInfo(string appKey, string userName, string appName, string password)
        {
            this.appKey = appKey;
            this.userName = userName;
            this.appName = appName;
            this.password = password;
        }
       
        public void Login()
        {
            // Only the app key, user name and password are sent; appName is stored but not part of
            // this request.
            System.Xml.XmlDocument responseXml = ExecuteCommand(APICommands.LOGIN, new APIParam[] { new APIParam("appKey", this.appKey), new APIParam("userName", this.userName), new APIParam("password", this.password) }, this);
            // If the reply lacks Response/SessionToken, SelectSingleNode returns null and
            // InnerText throws, so sessionToken keeps its earlier value.
            String szResult = responseXml.SelectSingleNode("Response/SessionToken").InnerText;
            this.sessionToken = szResult;
        }       
    }
}
