/*
 * Two holders of an upload host and access token, each filled once in its constructor from child
 * elements of an XML node. UploadNode reads IPAddress and AccessToken, UploadStorageNode reads
 * UploadHost and UploadToken, and both expose the values read-only.
 */
using System.Net;
using System.Xml;

namespace GartaZo
{
    public class UploadNode
    {
        private string host;
        public string Host { get { return this.host; } }

        private string accessToken;
        public string AccessToken { get { return this.accessToken; } }

        public UploadNode(XmlNode node)
        {
            host = node.SelectSingleNode("IPAddress").InnerText;
            accessToken = node.SelectSingleNode("AccessToken").InnerText;
        }
    }

    public class UploadStorageNode
    {
        private string host;
        public string Host { get { return this.host; } }

        private string accessToken;
        public string AccessToken { get { return this.accessToken; } }

        public UploadStorageNode(XmlNode node)
        {
            host = node.SelectSingleNode("UploadHost").InnerText;
            accessToken = node.SelectSingleNode("UploadToken").InnerText;
        }
    }
}
