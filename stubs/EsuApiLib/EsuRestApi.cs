// Part of the EsuApiLib stand-in (see EsuApi.cs): the calls over Atmos's REST protocol. Each request goes
// to http://host:port/rest/<resource> with x-emc-uid ("subtenant/uid") and x-emc-date, and is signed:
// x-emc-signature = Base64(HMAC-SHA1(Base64Decode(secret), method \n content-type \n range \n date \n
// lowercased path and query \n the sorted, lowercased "x-emc-name:value" headers joined by \n)).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace EsuApiLib.Rest
{
    /// <summary>
    /// Turns each Atmos call into an HttpWebRequest made by Build, which stamps the uid and date,
    /// lets the caller's callback add its x-emc headers and only then signs, so a header added or
    /// changed after Build returns is not covered by the signature. Calls that need a reply go
    /// through Send, which writes any body and turns an error reply with an XML body into an
    /// EsuException. The NoAction methods return the signed request unsent, so the caller writes
    /// the body and reads the response itself. ListDirectory writes the reply's continuation token
    /// back into the ListOptions it was given.
    /// </summary>
    public class EsuRestApi : EsuApi
    {
        static readonly XNamespace Cos = "http://www.emc.com/cos/";

        readonly string baseUrl, uid;
        readonly byte[] secret;

        public EsuRestApi(string host, int port, string uid, string secret)
        {
            baseUrl = "http://" + host + ":" + port + "/rest/";
            this.uid = uid;
            this.secret = Convert.FromBase64String(secret);
        }

        public List<DirectoryEntry> ListDirectory(ObjectPath path, ListOptions options)
        {
            var request = Build("GET", path.Resource, null, r =>
            {
                if (options.IncludeMetadata) r.Headers["x-emc-include-meta"] = "1";
                if (options.Limit > 0) r.Headers["x-emc-limit"] = options.Limit.ToString(CultureInfo.InvariantCulture);
                if (!String.IsNullOrEmpty(options.Token)) r.Headers["x-emc-token"] = options.Token;
            });
            using (var response = Send(request, null))
            {
                options.Token = response.Headers["x-emc-token"];
                XDocument reply = XDocument.Load(response.GetResponseStream());
                return reply.Descendants(Cos + "DirectoryEntry").Select(e =>
                {
                    string type = (string)e.Element(Cos + "FileType");
                    return new DirectoryEntry
                    {
                        Path = new ObjectPath(path + (string)e.Element(Cos + "Filename") + (type == "directory" ? "/" : "")),
                        Id = new ObjectId((string)e.Element(Cos + "ObjectID")),
                        Type = type,
                        SystemMetadata = e.Element(Cos + "SystemMetadataList") == null ? null : ToList(e.Element(Cos + "SystemMetadataList")
                            .Elements(Cos + "Metadata").Select(m => new Metadata((string)m.Element(Cos + "Name"), (string)m.Element(Cos + "Value"))))
                    };
                }).ToList();
            }
        }

        public ObjectId CreateObjectOnPath(ObjectPath path, Acl acl, MetadataList metadata, byte[] data, string mimeType)
        {
            var request = Build("POST", path.Resource, mimeType ?? "application/octet-stream", r => AddMetadata(r, acl, metadata, null));
            using (var response = Send(request, data ?? new byte[0]))
            {
                string location = response.Headers["Location"];
                return new ObjectId(location.Substring(location.LastIndexOf('/') + 1));
            }
        }

        public void DeleteObject(Identifier id)
        {
            Send(Build("DELETE", id.Resource, null, null), null).Close();
        }

        public ObjectInfo GetObjectInfo(Identifier id)
        {
            using (var response = Send(Build("GET", id.Resource + "?info", null, null), null))
            {
                XDocument reply = XDocument.Load(response.GetResponseStream());
                return new ObjectInfo { ObjectId = new ObjectId(reply.Descendants(Cos + "objectId").First().Value) };
            }
        }

        public void Rename(ObjectPath source, ObjectPath destination, bool force)
        {
            var request = Build("POST", source.Resource + "?rename", "application/octet-stream", r =>
            {
                r.Headers["x-emc-path"] = destination.ToString().Substring(1);
                r.Headers["x-emc-force"] = force ? "true" : "false";
            });
            Send(request, new byte[0]).Close();
        }

        public MetadataList GetSystemMetadata(Identifier id, MetadataTags tags)
        {
            var request = Build("GET", id.Resource + "?metadata/system", null, r =>
            {
                if (tags != null) r.Headers["x-emc-tags"] = string.Join(",", tags.Select(t => t.Name));
            });
            using (var response = Send(request, null))
                return ToList((response.Headers["x-emc-meta"] ?? "").Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split(new[] { '=' }, 2)).Select(p => new Metadata(p[0], p.Length > 1 ? p[1] : "")));
        }

        public HttpWebRequest ReadObjectNoAction(Identifier id)
        {
            return Build("GET", id.Resource, null, null);
        }

        public HttpWebRequest CreateObjectOnPathNoAction(ObjectPath path, string mimeType)
        {
            return Build("POST", path.Resource, mimeType ?? "application/octet-stream", null);
        }

        public HttpWebRequest UpdateObjectNoAction(Identifier id, Acl acl, MetadataList metadata, MetadataList listableMetadata, Extent extent, string mimeType)
        {
            return Build("PUT", id.Resource, mimeType ?? "application/octet-stream", r =>
            {
                AddMetadata(r, acl, metadata, listableMetadata);
                if (extent != null) r.AddRange(extent.Offset, extent.Offset + extent.Size - 1);
            });
        }

        /// <summary>The listable tags under the tag (its name empty: the top-level ones).</summary>
        public MetadataTags GetListableTags(MetadataTag tag)
        {
            var request = Build("GET", "objects?listabletags", null, r =>
            {
                if (!String.IsNullOrEmpty(tag.Name)) r.Headers["x-emc-tags"] = tag.Name;
            });
            var tags = new MetadataTags();
            using (var response = Send(request, null))
                tags.AddRange((response.Headers["x-emc-listable-tags"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(t => new MetadataTag(t.Trim(), true)));
            return tags;
        }

        public ServiceInformation GetServiceInformation()
        {
            using (var response = Send(Build("GET", "service", null, null), null))
                return new ServiceInformation { AtmosVersion = (string)XDocument.Load(response.GetResponseStream()).Descendants("Atmos").First() };
        }

        static MetadataList ToList(IEnumerable<Metadata> items)
        {
            var list = new MetadataList();
            list.AddRange(items);
            return list;
        }

        static void AddMetadata(HttpWebRequest request, Acl acl, MetadataList metadata, MetadataList listable)
        {
            if (acl != null) request.Headers["x-emc-useracl"] = string.Join(",", acl.Select(g => g.Key + "=" + g.Value));
            if (metadata != null) request.Headers["x-emc-meta"] = string.Join(",", metadata.Select(m => m.Name + "=" + m.Value));
            if (listable != null) request.Headers["x-emc-listable-meta"] = string.Join(",", listable.Select(m => m.Name + "=" + m.Value));
        }

        // A request to the resource with the given headers, signed but not sent.
        HttpWebRequest Build(string method, string resource, string contentType, Action<HttpWebRequest> headers)
        {
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + resource);
            request.Method = method;
            if (contentType != null) request.ContentType = contentType;
            request.Headers["x-emc-uid"] = uid;
            request.Headers["x-emc-date"] = DateTime.UtcNow.ToString("r");
            if (headers != null) headers(request);
            request.Headers["x-emc-signature"] = Signature(secret, method, request.ContentType, request.Headers["Range"], request.Headers["Date"],
                request.RequestUri.PathAndQuery, request.Headers.AllKeys.Select(k => new KeyValuePair<string, string>(k, request.Headers[k])));
            return request;
        }

        /// <summary>The signature of a request (the stand-in server checks it the same way).</summary>
        public static string Signature(byte[] secret, string method, string contentType, string range, string date, string pathAndQuery,
            IEnumerable<KeyValuePair<string, string>> headers)
        {
            var emc = headers.Where(h => h.Key.StartsWith("x-emc-", StringComparison.OrdinalIgnoreCase) && !h.Key.Equals("x-emc-signature", StringComparison.OrdinalIgnoreCase))
                .Select(h => h.Key.ToLowerInvariant() + ":" + h.Value.Trim()).OrderBy(h => h, StringComparer.Ordinal);
            string toSign = method + "\n" + contentType + "\n" + range + "\n" + date + "\n" + pathAndQuery.ToLowerInvariant() + "\n" + string.Join("\n", emc);
            using (var hmac = new HMACSHA1(secret))
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign)));
        }

        // Sends the request (with the body, if any); an Atmos error reply becomes an EsuException.
        static HttpWebResponse Send(HttpWebRequest request, byte[] body)
        {
            try
            {
                if (body != null)
                {
                    request.ContentLength = body.Length;
                    using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
                }
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                if (e.Response == null) throw;
                using (e.Response)
                {
                    XElement error;
                    try { error = XElement.Load(e.Response.GetResponseStream()); }
                    catch (Exception) { throw e; }
                    throw new EsuException((string)error.Element("Message"), (int)error.Element("Code"));
                }
            }
        }
    }
}
