// Stands in for an OpenStack Swift object store (Rackspace Cloud Files, HP Cloud), which 007 gladopens and
// 011 gladhp reach through the Rackspace.CloudFiles client. Auth: v1 (GET /auth/v1.0 with X-Auth-User,
// "account:user" or "user", and X-Auth-Key) and Keystone v2 (POST /v2.0/tokens, passwordCredentials and
// tenantName or tenantId = account; the catalog's object-store endpoint is in REGION). Storage at /v1/AUTH_<account>:
// containers list/create, listings with prefix, delimiter, marker, limit as plain, json or xml, objects
// PUT/GET/HEAD/DELETE with X-Object-Manifest (segments joined on GET) and X-Object-Meta-*, copy by
// X-Copy-From or COPY with Destination. Objects are files ROOT/<account>/<container>/o<escaped name>, their
// headers in m<escaped name> beside them.
// Usage: mono Swift.exe ROOT PORT REGION account:user:key[:container,...] ...   (binds 127.0.0.1 only; the
// containers named are made at start)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Swift
{
    public class Server : IDisposable
    {
        static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(12);

        readonly string root, baseUrl, region;
        readonly string[][] accounts;
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, KeyValuePair<string, DateTime>> tokens = new Dictionary<string, KeyValuePair<string, DateTime>>();

        public Server(string root, int port, string region, IEnumerable<string> accounts)
        {
            this.root = Path.GetFullPath(root);
            this.baseUrl = "http://127.0.0.1:" + port;
            this.region = region;
            this.accounts = accounts.Select(a => a.Split(new[] { ':' }, 4)).ToArray();
            listener.Prefixes.Add(baseUrl + "/");
        }

        public static void Main(string[] args)
        {
            new Server(args[0], int.Parse(args[1]), args[2], args.Skip(3)).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public Server Start()
        {
            foreach (string[] account in accounts.Where(a => a.Length > 3))
                foreach (string container in account[3].Split(','))
                    Directory.CreateDirectory(Path.Combine(root, account[0], "c" + Uri.EscapeDataString(container)));
            Directory.CreateDirectory(root);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
            return this;
        }

        public void Dispose() { listener.Close(); }

        void Handle(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                string path = context.Request.RawUrl.Split('?')[0];
                if (path.StartsWith("/v1/"))
                    Storage(context, path.Split(new[] { '/' }, 5).Skip(2).Select(Uri.UnescapeDataString).ToArray());
                else if (path.TrimEnd('/').EndsWith("/tokens"))
                    Keystone(context);
                else if (path.StartsWith("/auth") || path.StartsWith("/v1.0"))
                    AuthV1(context);
                else
                    response.StatusCode = 404;
            }
            catch (Exception e)
            {
                try { response.StatusCode = 500; Console.Error.WriteLine(e); } catch (Exception) { }
            }
            try { response.Close(); } catch (Exception) { }
        }

        string NewToken(string account)
        {
            string token = "tk" + Guid.NewGuid().ToString("N");
            lock (tokens)
                tokens[token] = new KeyValuePair<string, DateTime>(account, DateTime.UtcNow + TokenLifetime);
            return token;
        }

        string StorageUrl(string account) { return baseUrl + "/v1/AUTH_" + account; }

        void AuthV1(HttpListenerContext context)
        {
            string user = context.Request.Headers["X-Auth-User"] ?? context.Request.Headers["X-Storage-User"] ?? "";
            string key = context.Request.Headers["X-Auth-Key"] ?? context.Request.Headers["X-Storage-Pass"];
            string[] account = accounts.FirstOrDefault(a => (user == a[1] || user == a[0] + ":" + a[1]) && key == a[2]);
            if (account == null)
            {
                context.Response.StatusCode = 401;
                return;
            }
            context.Response.StatusCode = 204;
            context.Response.Headers["X-Auth-Token"] = context.Response.Headers["X-Storage-Token"] = NewToken(account[0]);
            context.Response.Headers["X-Storage-Url"] = StorageUrl(account[0]);
            context.Response.Headers["X-Auth-Token-Expires"] = ((int)TokenLifetime.TotalSeconds).ToString();
        }

        void Keystone(HttpListenerContext context)
        {
            XElement auth = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(context.Request.InputStream, XmlDictionaryReaderQuotas.Max)).Element("auth");
            XElement credentials = auth == null ? null : auth.Element("passwordCredentials");
            string[] account = credentials == null ? null : accounts.FirstOrDefault(a => ((string)auth.Element("tenantName") ?? (string)auth.Element("tenantId")) == a[0]
                && (string)credentials.Element("username") == a[1] && (string)credentials.Element("password") == a[2]);
            if (account == null)
            {
                Reply(context.Response, 401, "application/json", "{\"error\":{\"code\":401,\"title\":\"Unauthorized\"}}");
                return;
            }
            string body = string.Format("{{\"access\":{{\"token\":{{\"id\":\"{0}\",\"expires\":\"{1:yyyy-MM-ddTHH:mm:ssZ}\",\"tenant\":{{\"name\":{2}}}}}," +
                "\"serviceCatalog\":[{{\"type\":\"object-store\",\"name\":\"swift\",\"endpoints\":[{{\"region\":{3},\"publicURL\":{4}}}]}}]}}}}",
                NewToken(account[0]), DateTime.UtcNow + TokenLifetime, Json(account[0]), Json(region), Json(StorageUrl(account[0])));
            Reply(context.Response, 200, "application/json", body);
        }

        // parts: AUTH_<account>, then container and object name when given.
        void Storage(HttpListenerContext context, string[] parts)
        {
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            KeyValuePair<string, DateTime> grant;
            bool known;
            lock (tokens)
                known = tokens.TryGetValue(request.Headers["X-Auth-Token"] ?? "", out grant);
            if (!known || grant.Value < DateTime.UtcNow || "AUTH_" + grant.Key != parts[0])
            {
                response.StatusCode = 401;
                return;
            }
            string account = Path.Combine(root, grant.Key);
            string container = parts.Length > 1 && parts[1] != "" ? parts[1] : null;
            string name = parts.Length > 2 && parts[2] != "" ? parts[2] : null;
            string folder = container == null ? null : Path.Combine(account, "c" + Uri.EscapeDataString(container));

            if (container == null)
            {
                // Any method on the account path gets the container listing in this stub, and
                // prefix, marker and limit are ignored for it, unlike Swift, which pages account
                // listings like container ones and answers HEAD with counts in headers.
                Directory.CreateDirectory(account);
                List<string> names = Directory.GetDirectories(account).Select(d => Uri.UnescapeDataString(Path.GetFileName(d).Substring(1)))
                    .OrderBy(n => n, StringComparer.Ordinal).ToList();
                Listing(request, response, "account", null, names.Select(n => new Entry { Name = n }).ToList());
            }
            else if (name == null)
            {
                // Container DELETE gets 405 in this stub, and container HEAD gives a bare 204,
                // unlike Swift, which deletes an empty container (409 if objects remain) and
                // returns X-Container-Object-Count and X-Container-Bytes-Used on HEAD.
                if (request.HttpMethod == "PUT")
                {
                    response.StatusCode = Directory.Exists(folder) ? 202 : 201;
                    Directory.CreateDirectory(folder);
                }
                else if (!Directory.Exists(folder))
                    response.StatusCode = 404;
                else if (request.HttpMethod == "GET")
                    Listing(request, response, "container", container, List(folder, request.QueryString));
                else
                    response.StatusCode = request.HttpMethod == "HEAD" ? 204 : 405;
            }
            else if (!Directory.Exists(folder))
                response.StatusCode = 404;
            else if (request.HttpMethod == "PUT" && request.Headers["X-Copy-From"] == null)
                Put(request.InputStream, folder, name, request.Headers.AllKeys.Where(Kept).ToDictionary(k => k, k => request.Headers[k]), response);
            else if (request.HttpMethod == "PUT" || request.HttpMethod == "COPY")
            {
                // PUT here with X-Copy-From /container/object, or COPY from here to Destination /container/object.
                string[] other = Uri.UnescapeDataString(request.Headers[request.HttpMethod == "PUT" ? "X-Copy-From" : "Destination"]).TrimStart('/').Split(new[] { '/' }, 2);
                string otherFolder = Path.Combine(account, "c" + Uri.EscapeDataString(other[0]));
                string[] from = request.HttpMethod == "PUT" ? new[] { otherFolder, other[1] } : new[] { folder, name };
                string[] to = request.HttpMethod == "PUT" ? new[] { folder, name } : new[] { otherFolder, other[1] };
                if (!File.Exists(DataFile(from[0], from[1])) || !Directory.Exists(to[0]))
                {
                    response.StatusCode = 404;
                    return;
                }
                using (Stream source = File.OpenRead(DataFile(from[0], from[1])))
                    Put(source, to[0], to[1], Headers(from[0], from[1]).Where(h => h.Key != "ETag").ToDictionary(h => h.Key, h => h.Value), response);
            }
            else if (!File.Exists(DataFile(folder, name)))
                response.StatusCode = 404;
            else if (request.HttpMethod == "DELETE")
            {
                File.Delete(DataFile(folder, name));
                File.Delete(MetaFile(folder, name));
                response.StatusCode = 204;
            }
            else if (request.HttpMethod == "GET" || request.HttpMethod == "HEAD")
                Get(account, folder, name, request.HttpMethod == "HEAD", response);
            else
                response.StatusCode = 405;
        }

        /// <summary>
        /// Only these headers are stored with an object in this stub; Swift also keeps headers such
        /// as Content-Disposition and Content-Encoding and returns them on GET.
        /// </summary>
        static bool Kept(string header)
        {
            return header.StartsWith("X-Object-Meta-", StringComparison.OrdinalIgnoreCase)
                || string.Equals(header, "X-Object-Manifest", StringComparison.OrdinalIgnoreCase)
                || string.Equals(header, "Content-Type", StringComparison.OrdinalIgnoreCase);
        }

        static string DataFile(string folder, string name) { return Path.Combine(folder, "o" + Uri.EscapeDataString(name)); }
        static string MetaFile(string folder, string name) { return Path.Combine(folder, "m" + Uri.EscapeDataString(name)); }

        static Dictionary<string, string> Headers(string folder, string name)
        {
            string meta = MetaFile(folder, name);
            return (File.Exists(meta) ? File.ReadAllLines(meta) : new string[0]).Select(l => l.Split(new[] { ": " }, 2, StringSplitOptions.None))
                .ToDictionary(p => p[0], p => p[1], StringComparer.OrdinalIgnoreCase);
        }

        static void Put(Stream body, string folder, string name, Dictionary<string, string> headers, HttpListenerResponse response)
        {
            string temp = Path.Combine(folder, "t" + Guid.NewGuid().ToString("N"));
            using (Stream file = File.Create(temp))
                body.CopyTo(file);
            // An ETag sent with the upload is not compared with the computed MD5 in this stub,
            // unlike Swift, which refuses a mismatch with 422.
            using (Stream file = File.OpenRead(temp))
            using (MD5 md5 = MD5.Create())
                headers["ETag"] = BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLowerInvariant();
            if (!headers.ContainsKey("Content-Type"))
                headers["Content-Type"] = "application/octet-stream";
            File.WriteAllLines(MetaFile(folder, name), headers.Select(h => h.Key + ": " + h.Value.Replace("\n", " ")));
            if (File.Exists(DataFile(folder, name)))
                File.Delete(DataFile(folder, name));
            File.Move(temp, DataFile(folder, name));
            response.StatusCode = 201;
            response.Headers["ETag"] = headers["ETag"];
        }

        /// <summary>
        /// A Range header is ignored in this stub, which always sends the whole object with 200,
        /// unlike Swift, which answers a Range request with 206 and only the bytes asked for.
        /// </summary>
        void Get(string account, string folder, string name, bool headOnly, HttpListenerResponse response)
        {
            Dictionary<string, string> headers = Headers(folder, name);
            List<string> files = new List<string> { DataFile(folder, name) };
            string manifest;
            if (headers.TryGetValue("X-Object-Manifest", out manifest))
            {
                // A large object: the segments named container/prefix, in name order.
                string[] segments = manifest.Split(new[] { '/' }, 2);
                string segmentFolder = Path.Combine(account, "c" + Uri.EscapeDataString(segments[0]));
                files = Directory.Exists(segmentFolder) ? Objects(segmentFolder).Where(n => n.StartsWith(segments.Length > 1 ? segments[1] : ""))
                    .Select(n => DataFile(segmentFolder, n)).ToList() : new List<string>();
            }
            foreach (KeyValuePair<string, string> h in headers)
                if (h.Key != "Content-Type") response.Headers[h.Key] = h.Value;
            response.ContentType = headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "application/octet-stream";
            response.Headers["Last-Modified"] = File.GetLastWriteTimeUtc(DataFile(folder, name)).ToString("r");
            response.StatusCode = 200;
            response.ContentLength64 = files.Sum(f => new FileInfo(f).Length);
            if (headOnly)
                return;
            foreach (string f in files)
                using (Stream s = File.OpenRead(f))
                    s.CopyTo(response.OutputStream);
        }

        static IEnumerable<string> Objects(string folder)
        {
            return Directory.GetFiles(folder, "o*").Select(f => Uri.UnescapeDataString(Path.GetFileName(f).Substring(1))).OrderBy(n => n, StringComparer.Ordinal);
        }

        class Entry { public string Name, Subdir, Hash, Type, Modified; public long Bytes; }

        // Objects above the marker under the prefix; with a delimiter, names past it fold into one subdir.
        static List<Entry> List(string folder, System.Collections.Specialized.NameValueCollection query)
        {
            string prefix = query["prefix"] ?? "", delimiter = query["delimiter"], marker = query["marker"] ?? "";
            int limit;
            if (!int.TryParse(query["limit"], out limit) || limit <= 0 || limit > 10000)
                limit = 10000;
            List<Entry> entries = new List<Entry>();
            foreach (string name in Objects(folder))
            {
                if (!name.StartsWith(prefix, StringComparison.Ordinal) || string.CompareOrdinal(name, marker) <= 0)
                    continue;
                int cut = string.IsNullOrEmpty(delimiter) ? -1 : name.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal);
                if (cut >= 0)
                {
                    string subdir = name.Substring(0, cut + delimiter.Length);
                    if (marker.StartsWith(subdir, StringComparison.Ordinal) || (entries.Count > 0 && entries[entries.Count - 1].Subdir == subdir))
                        continue;
                    entries.Add(new Entry { Name = subdir, Subdir = subdir });
                }
                else
                {
                    Dictionary<string, string> headers = Headers(folder, name);
                    entries.Add(new Entry
                    {
                        Name = name,
                        Bytes = new FileInfo(DataFile(folder, name)).Length,
                        Hash = headers.ContainsKey("ETag") ? headers["ETag"] : "",
                        Type = headers.ContainsKey("Content-Type") ? headers["Content-Type"] : "application/octet-stream",
                        Modified = File.GetLastWriteTimeUtc(DataFile(folder, name)).ToString("yyyy-MM-ddTHH:mm:ss.ffffff", CultureInfo.InvariantCulture)
                    });
                }
                if (entries.Count == limit)
                    break;
            }
            return entries;
        }

        // Writes a listing in the format asked (format=, else Accept), plain text by default.
        static void Listing(HttpListenerRequest request, HttpListenerResponse response, string kind, string container, List<Entry> entries)
        {
            string format = request.QueryString["format"] ?? ((request.Headers["Accept"] ?? "").Contains("json") ? "json" : (request.Headers["Accept"] ?? "").Contains("xml") ? "xml" : "plain");
            if (format == "json")
                Reply(response, 200, "application/json; charset=utf-8", "[" + string.Join(",", entries.Select(e =>
                    e.Subdir != null ? "{\"subdir\":" + Json(e.Subdir) + "}"
                    : kind == "account" ? "{\"name\":" + Json(e.Name) + "}"
                    : string.Format("{{\"name\":{0},\"hash\":\"{1}\",\"bytes\":{2},\"content_type\":{3},\"last_modified\":\"{4}\"}}", Json(e.Name), e.Hash, e.Bytes, Json(e.Type), e.Modified))) + "]");
            else if (format == "xml")
            {
                XElement list = new XElement(kind, entries.Select(e =>
                    e.Subdir != null ? new XElement("subdir", new XAttribute("name", e.Subdir), new XElement("name", e.Subdir))
                    : kind == "account" ? new XElement("container", new XElement("name", e.Name))
                    : new XElement("object", new XElement("name", e.Name), new XElement("hash", e.Hash), new XElement("bytes", e.Bytes),
                        new XElement("content_type", e.Type), new XElement("last_modified", e.Modified))));
                list.SetAttributeValue("name", container);
                Reply(response, 200, "application/xml; charset=utf-8", new XDeclaration("1.0", "UTF-8", null) + "\n" + list);
            }
            else
                Reply(response, entries.Count == 0 ? 204 : 200, "text/plain; charset=utf-8", string.Concat(entries.Select(e => e.Name + "\n")));
        }

        static void Reply(HttpListenerResponse response, int status, string type, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = type;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        static string Json(string s)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in s ?? "")
                sb.Append(c == '"' || c == '\\' || c < ' ' ? "\\u" + ((int)c).ToString("x4") : c.ToString());
            return sb.Append('"').ToString();
        }
    }
}
