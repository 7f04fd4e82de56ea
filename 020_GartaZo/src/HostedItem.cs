using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Web;


namespace GartaZo
{
    // hosted node account object
    public class HostedItem : Transport
    {
        private AccountLogin accountLogin = null;

        private bool isFile = false;
        public bool IsFile { get { return this.isFile; } }

        private string sharePath;
        public string SharePath { get { return this.sharePath; } }

        // Constructor
        internal HostedItem(AccountLogin accountLogin, XmlNode node)
        {
            this.accountLogin = accountLogin;
            // bool.Parse throws on anything but "True" or "False" in any case, and a missing
            // element throws as well.
            isFile = bool.Parse(node.SelectSingleNode("IsFile").InnerText);
            sharePath = node.SelectSingleNode("SharePath").InnerText;
        }

        // get URL for this file object
        public string GetFileURL()
        {
            // make sure this is a file, not a folder
            if (!isFile) throw new SDKException("Cannot get a download link for a folder.");

            string downloadHost = Utilities.GetFileDownloadNode(accountLogin, this.sharePath);
            // The URL is always built under the login username, even when the session is
            // impersonating someone else.
            StringBuilder sb = new StringBuilder(downloadHost + "/" + accountLogin.AppName + "/" + accountLogin.Username);

            // I don't believe this condition should ever be false; however, we need to keep our testing overhead to a minimum.
            if (this.sharePath[0] == '/')
            {
                sb.Append(EscapePath(this.sharePath));
            }
            else
            {
                sb.Append("/" + EscapePath(sharePath));
            }

            // create the full download URL and return it.
            UriBuilder builder = new UriBuilder(sb.ToString());
            // Port -1 leaves the port out of the result, so a host given without an explicit port
            // gains none.
            builder.Port = -1;
            return builder.ToString();
        }

        // escape each segment of a path, keeping the separators
        private static string EscapePath(string path)
        {
            string[] parts = path.Split('/');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = Uri.EscapeDataString(parts[i]);
            }
            return string.Join("/", parts);
        }

        // return a list of all hosted items
        internal static HostedItem[] ListHostedItems(AccountLogin accountLogin, int pageNumber, int pageSize)
        {
            // Execute Command
            APIParam[] parms = new APIParam[] {
				new APIParam("pageNumber", pageNumber.ToString()),
                new APIParam("pageSize", pageSize.ToString())
			};
            XmlDocument xml = Transport.ExecuteCommand(APICommands.LIST_HOSTED_ITEMS, parms, accountLogin);

            // Create return object
            XmlNodeList nodes = xml.SelectNodes("Response/HostedItem");
            List<HostedItem> items = new List<HostedItem>();
            foreach (XmlNode node in nodes)
            {
                // Each item keeps the login it was listed with, and GetFileURL later uses it.
                items.Add(new HostedItem(accountLogin, node));
            }


            return items.ToArray();
        }

        // Override for console logging naming
        public override string ToString()
        {
            return (this.isFile ? "File : " : "Folder : ") + this.sharePath;
        }
    }
}
