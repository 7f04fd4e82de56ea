// Stands in for Rackspace.CloudFiles, the project's fork of the Cloud Files (OpenStack Swift) client that
// returns user.* types: the members 007 (gladopens), 011 (gladhp) and the portal's OpenStack pages call,
// over HttpWebRequest and Swift's REST protocol. Connection signs in with v1 auth (X-Auth-User/X-Auth-Key
// to the auth URL); ConnectionEx with Keystone v2 (POST tokens, the object-store endpoint of the region).
// A named cloud (Utils.AuthUrl) reaches the address of the appSetting "CloudFiles_AuthUrl_<name>", else
// of "CloudFiles_AuthUrl"; with neither the name has no address.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Rackspace.CloudFiles.Utils
{
    /// <summary>
    /// Named clouds (every name the callers use or parse). Names that differ only in case are one value,
    /// so that a name parsed ignoring case (a wizard's ?f=) equals each spelling.
    /// </summary>
    public enum AuthUrl
    {
        Default, Internal, RACK_US, US, Us = US, RackspaceUS, Rackspace, UK, Uk = UK, RackspaceUK, CLOUDPRO, INT_US,
        Internap, InternapCloud, HpCloud, CloudFilesHPCloud, OpenStack, CUSTOM, Custom = CUSTOM
    }
}

namespace Rackspace.CloudFiles.Domain
{
    /// <summary>An object's headers (HEAD), its length among them.</summary>
    public class StorageItemInformation
    {
        public WebHeaderCollection headers;
        public string ContentLength { get { return headers["Content-Length"]; } }
    }

    public class UserCredentials
    {
        public readonly Uri AuthUrl;
        public readonly string Username;
        public readonly string Api_access_key;

        public UserCredentials(string username, string api_access_key, Utils.AuthUrl authUrl)
            : this(Resolve(authUrl), username, api_access_key) { }

        public UserCredentials(Uri authUrl, string username, string api_access_key)
        {
            AuthUrl = authUrl;
            Username = username;
            Api_access_key = api_access_key;
        }

        static Uri Resolve(Utils.AuthUrl name)
        {
            string address = ConfigurationManager.AppSettings["CloudFiles_AuthUrl_" + name] ?? ConfigurationManager.AppSettings["CloudFiles_AuthUrl"];
            if (string.IsNullOrEmpty(address))
                throw new ConfigurationErrorsException("no address set for the cloud " + name);
            return new Uri(address);
        }
    }
}

namespace Rackspace.CloudFiles
{
    using Utils;
    using Domain;

    /// <summary>Listing options; StartMarker and MaxKeys are the fork's other names for Marker and Limit.</summary>
    public enum GetListParameters { Limit, Marker, Prefix, Delimiter, StartMarker = Marker, MaxKeys = Limit }

    /// <summary>
    /// A container listing under a prefix: files holds the objects and sub-folders below the prefix's last
    /// "/" (Key relative to it, RawKey the object name), null when the container is missing; containSelf
    /// says the folder marker object named as the prefix exists; marker is the last name when the listing
    /// stopped at its limit (more follow), else null.
    /// </summary>
    public class OpenStackDirResult
    {
        public List<user.FileNode> files;
        public bool containSelf;
        public string marker;
    }

    /// <summary>A Swift account signed in with v1 auth.</summary>
    public class Connection : SwiftAccount
    {
        public Connection(UserCredentials credentials)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(credentials.AuthUrl);
            request.Headers["X-Auth-User"] = credentials.Username;
            request.Headers["X-Auth-Key"] = credentials.Api_access_key;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                token = response.Headers["X-Auth-Token"];
                storageUrl = response.Headers["X-Storage-Url"];
                double seconds;
                expires = double.TryParse(response.Headers["X-Auth-Token-Expires"], out seconds) ? DateTime.UtcNow.AddSeconds(seconds) : DateTime.MaxValue;
            }
        }

        public bool IsAuthenticated()
        {
            return token != null && expires > DateTime.UtcNow;
        }
    }

    /// <summary>
    /// A Swift account signed in with Keystone v2: tenant, user and password at authUrl. The tenant is a
    /// name, or "tenantName::name" / "tenantID::id" as the portal's KeyStone page stores it.
    /// </summary>
    public class ConnectionEx : SwiftAccount
    {
        public ConnectionEx(string authUrl, string region, string tenantName, string userName, string password)
        {
            string url = authUrl.TrimEnd('/');
            if (!url.EndsWith("/tokens"))
                url += "/tokens";
            string tenantKey = "tenantName";
            if (tenantName != null && tenantName.StartsWith("tenantID::"))
            {
                tenantKey = "tenantId";
                tenantName = tenantName.Substring("tenantID::".Length);
            }
            else if (tenantName != null && tenantName.StartsWith("tenantName::"))
                tenantName = tenantName.Substring("tenantName::".Length);
            string body = string.Format("{{\"auth\":{{\"{3}\":{0},\"passwordCredentials\":{{\"username\":{1},\"password\":{2}}}}}}}",
                Json(tenantName), Json(userName), Json(password), tenantKey);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.Accept = "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            using (Stream s = request.GetRequestStream())
                s.Write(bytes, 0, bytes.Length);

            XElement access;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (Stream s = response.GetResponseStream())
                access = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(s, XmlDictionaryReaderQuotas.Max)).Element("access");
            token = (string)access.Element("token").Element("id");
            expires = DateTime.Parse((string)access.Element("token").Element("expires"), null, System.Globalization.DateTimeStyles.AdjustToUniversal);
            XElement endpoint = access.Element("serviceCatalog").Elements()
                .Where(service => (string)service.Element("type") == "object-store")
                .SelectMany(service => service.Element("endpoints").Elements())
                .FirstOrDefault(e => string.IsNullOrEmpty(region) || (string)e.Element("region") == region);
            if (endpoint == null)
                throw new WebException("no object-store endpoint in region " + region);
            storageUrl = (string)endpoint.Element("publicURL");
        }

        public string StorageUrl { get { return storageUrl; } }

        /// <summary>Hours left before the token expires.</summary>
        public double TokenTtlHour { get { return (expires - DateTime.UtcNow).TotalHours; } }

        static string Json(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
                sb.Append(c == '"' || c == '\\' || c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            return sb.Append('"').ToString();
        }
    }

    /// <summary>The storage calls, against the storage URL with the token both sign-ins give.</summary>
    public abstract class SwiftAccount
    {
        protected string token, storageUrl;
        protected DateTime expires;

        string Url(string container, string name = null)
        {
            string url = storageUrl.TrimEnd('/') + "/" + Uri.EscapeDataString(container);
            if (name != null)
                url += "/" + string.Join("/", name.Split('/').Select(Uri.EscapeDataString));
            return url;
        }

        HttpWebResponse Send(string method, string url, Stream body = null, params string[] headers)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Headers["X-Auth-Token"] = token;
            for (int i = 0; i < headers.Length; i += 2)
                request.Headers[headers[i]] = headers[i + 1];
            if (method == "PUT")
            {
                request.ContentType = "application/octet-stream";
                request.ContentLength = body == null ? 0 : body.Length - body.Position;
                using (Stream s = request.GetRequestStream())
                    if (body != null) body.CopyTo(s);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        static string Text(HttpWebResponse response)
        {
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        public List<string> GetContainers()
        {
            return Text(Send("GET", storageUrl)).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public void CreateContainer(string container)
        {
            Send("PUT", Url(container)).Close();
        }

        public List<string> GetContainerItemList(string container)
        {
            return Text(Send("GET", Url(container))).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public OpenStackDirResult GetContainerItemListXml(string container, Dictionary<GetListParameters, string> parameters)
        {
            string prefix, limitText;
            parameters.TryGetValue(GetListParameters.Prefix, out prefix);
            prefix = prefix ?? "";
            StringBuilder query = new StringBuilder("?format=xml");
            foreach (KeyValuePair<GetListParameters, string> p in parameters)
                query.Append("&" + new[] { "limit", "marker", "prefix", "delimiter" }[(int)p.Key] + "=" + Uri.EscapeDataString(p.Value));

            OpenStackDirResult result = new OpenStackDirResult();
            XElement listing;
            try
            {
                listing = XElement.Parse(Text(Send("GET", Url(container) + query)));
            }
            catch (WebException e) when ((e.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return result;
            }

            result.files = new List<user.FileNode>();
            int cut = prefix.LastIndexOf('/') + 1;
            string last = null;
            foreach (XElement entry in listing.Elements())
            {
                last = (string)entry.Element("name");
                if (last == prefix && prefix.EndsWith("/"))
                {
                    result.containSelf = true;
                    continue;
                }
                user.FileNode node = new user.FileNode();
                node.RawKey = last;
                node.IsFolder = entry.Name == "subdir";
                node.Key = last.Substring(cut).TrimEnd('/');
                if (!node.IsFolder)
                {
                    node.Size = (long)entry.Element("bytes");
                    node.ETag = (string)entry.Element("hash");
                    node.LastModified = (string)entry.Element("last_modified");
                }
                result.files.Add(node);
            }
            int limit = parameters.TryGetValue(GetListParameters.Limit, out limitText) ? int.Parse(limitText) : 10000;
            if (listing.Elements().Count() >= limit)
                result.marker = last;
            return result;
        }

        public void PutStorageItem(string container, Stream storageStream, string storageItemName)
        {
            Send("PUT", Url(container, storageItemName), storageStream).Close();
        }

        public void DeleteStorageItem(string container, string storageItemName)
        {
            Send("DELETE", Url(container, storageItemName)).Close();
        }

        public void CopyStorageItem(string container, string sourceItemName, string destinationItemName)
        {
            Send("PUT", Url(container, destinationItemName), null,
                "X-Copy-From", "/" + Uri.EscapeDataString(container) + "/" + string.Join("/", sourceItemName.Split('/').Select(Uri.EscapeDataString))).Close();
        }

        public StorageItemInformation GetStorageItemInformation(string container, string storageItemName)
        {
            using (HttpWebResponse response = Send("HEAD", Url(container, storageItemName)))
                return new StorageItemInformation { headers = response.Headers };
        }

        /// <summary>The GET of the object, unsent: its URL and the header that authorises it.</summary>
        public user.DownloadResult GetStorageItemNoSubmit(string container, string storageItemName)
        {
            user.DownloadResult result = new user.DownloadResult();
            result.Url = Url(container, storageItemName);
            result.Para = AuthHeaders();
            result.Meta = new List<user.NamedValue>();
            result.StatusCode = HttpStatusCode.OK;
            result.Success = true;
            return result;
        }

        /// <summary>The PUT of the object, unsent: its URL, method and the header that authorises it.</summary>
        public user.UploadResult PutStorageItemNoSubmit(string container, string storageItemName)
        {
            user.UploadResult result = new user.UploadResult();
            result.Url = Url(container, storageItemName);
            result.Method = "PUT";
            result.Para = AuthHeaders();
            result.Meta = new List<user.NamedValue>();
            result.Success = true;
            return result;
        }

        List<user.NamedValue> AuthHeaders()
        {
            user.NamedValue auth = new user.NamedValue();
            auth.Name = "X-Auth-Token";
            auth.Value = token;
            return new List<user.NamedValue> { auth };
        }
    }
}
