// Stands in for an EMC Atmos 2.x storage service, the outside cloud that 006 (gladatmos2) reaches through
// EsuApiLib. It answers Atmos's REST calls on /rest/namespace/<path> and /rest/objects/<id> for the one
// subtenant/uid it is started with, refusing any request whose x-emc-signature does not match that
// secret (EsuRestApi.Signature). Namespace objects and directories are real files and folders under ROOT:
// create (POST), read (GET), update (PUT, whole or a byte range), delete, list (x-emc-limit, x-emc-token),
// rename (?rename), object info (?info) and system metadata (?metadata/system); the service information
// (/rest/service) and the listable tags (/rest/objects?listabletags, none).
// Usage: mono Atmos.exe ROOT PORT SUBTENANT/UID SECRET   (binds 127.0.0.1 only)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using EsuApiLib.Rest;

namespace Atmos
{
    public class Server
    {
        class Fault : Exception
        {
            public readonly int Code, Status;
            public Fault(int code, int status, string message) : base(message) { Code = code; Status = status; }
        }

        static readonly XNamespace Cos = "http://www.emc.com/cos/";

        readonly string root, uid;
        readonly byte[] secret;
        readonly HttpListener listener = new HttpListener();
        // Object ids of the namespace paths (relative to root, a directory's ending in "/"), given out as seen.
        readonly Dictionary<string, string> ids = new Dictionary<string, string>();

        public Server(string root, int port, string uid, string secret)
        {
            this.root = Path.GetFullPath(root).TrimEnd('/');
            this.uid = uid;
            this.secret = Convert.FromBase64String(secret);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            new Server(args[0], int.Parse(args[1]), args[2], args[3]).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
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
        }

        void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            try
            {
                lock (ids) Serve(context.Request, response);
            }
            catch (Exception e)
            {
                var fault = e as Fault ?? new Fault(1001, 500, "An unspecified error occurred: " + e.Message);
                response.StatusCode = fault.Status;
                Write(response, new XElement("Error", new XElement("Code", fault.Code), new XElement("Message", fault.Message)));
            }
            response.Close();
        }

        void Serve(HttpListenerRequest request, HttpListenerResponse response)
        {
            string signature = EsuRestApi.Signature(secret, request.HttpMethod, request.Headers["Content-Type"], request.Headers["Range"],
                request.Headers["Date"], request.RawUrl, request.Headers.AllKeys.Select(k => new KeyValuePair<string, string>(k, request.Headers[k])));
            if (request.Headers["x-emc-uid"] != uid || request.Headers["x-emc-signature"] != signature)
                throw new Fault(1032, 403, "There was a mismatch between the signature in the request and the signature computed by the server.");

            string query = request.Url.Query.TrimStart('?');
            if (request.HttpMethod == "GET" && request.RawUrl == "/rest/service")
            {
                // The version here is a fixed string, whereas a real service reports the version
                // it runs.
                Write(response, new XElement("Service", new XElement("Atmos", "2.0.0")));
                return;
            }
            if (request.HttpMethod == "GET" && request.RawUrl == "/rest/objects?listabletags")
            {
                // No object carries listable metadata here: no tag is listed under any tag.
                response.Headers["x-emc-listable-tags"] = "";
                return;
            }
            string rel = Resolve(request.RawUrl.Split('?')[0]);
            string local = Path.Combine(root, rel.TrimEnd('/'));
            bool isDir = Directory.Exists(local), isFile = !isDir && File.Exists(local);
            if (request.HttpMethod == "POST" && query == "")
            {
                if (isDir || isFile)
                    throw new Fault(1016, 400, "The resource you are trying to create already exists.");
                if (rel.EndsWith("/"))
                    Directory.CreateDirectory(local);
                else
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(local));
                    using (var file = File.Create(local)) request.InputStream.CopyTo(file);
                }
                response.StatusCode = 201;
                response.Headers["Location"] = "/rest/objects/" + Id(rel);
                return;
            }
            if (!isDir && !isFile)
                throw new Fault(1003, 404, "The requested object was not found.");
            if (isDir && !rel.EndsWith("/") && rel != "")
                rel += "/";
            switch (request.HttpMethod + " " + query)
            {
                case "POST rename":
                    string target = Path.Combine(root, (request.Headers["x-emc-path"] ?? "").Trim('/'));
                    if (!Path.GetFullPath(target).StartsWith(root + "/") || rel == "")
                        throw new Fault(1008, 400, "The requested resource was not found or is not valid.");
                    if (Directory.Exists(target) || File.Exists(target))
                    {
                        if (request.Headers["x-emc-force"] != "true" || Directory.Exists(target))
                            throw new Fault(1016, 400, "The resource you are trying to create already exists.");
                        File.Delete(target);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    if (isDir) Directory.Move(local, target); else File.Move(local, target);
                    string newRel = target.Substring(root.Length + 1) + (isDir ? "/" : "");
                    foreach (var moved in ids.Where(p => p.Key == rel || (isDir && p.Key.StartsWith(rel))).ToList())
                    {
                        ids.Remove(moved.Key);
                        ids[newRel + moved.Key.Substring(rel.Length)] = moved.Value;
                    }
                    return;
                case "GET info":
                    Write(response, new XElement(Cos + "GetObjectInfoResponse", new XElement(Cos + "objectId", Id(rel))));
                    return;
                case "GET metadata/system":
                    var tags = (request.Headers["x-emc-tags"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).ToList();
                    response.Headers["x-emc-meta"] = string.Join(", ", SystemMetadata(rel).Where(m => tags.Count == 0 || tags.Contains(m.Key))
                        .Select(m => m.Key + "=" + m.Value));
                    return;
                case "GET ":
                    if (isDir)
                        List(request, response, rel, local);
                    else
                    {
                        response.ContentType = "application/octet-stream";
                        using (var file = File.OpenRead(local))
                        {
                            response.ContentLength64 = file.Length;
                            file.CopyTo(response.OutputStream);
                        }
                    }
                    return;
                case "PUT ":
                    if (isDir)
                        throw new Fault(1022, 400, "The resource you are trying to update is a directory.");
                    string range = request.Headers["Range"];
                    using (var file = new FileStream(local, range == null ? FileMode.Truncate : FileMode.Open))
                    {
                        if (range != null)
                            file.Position = long.Parse(range.Substring(range.IndexOf('=') + 1).Split('-')[0]);
                        request.InputStream.CopyTo(file);
                    }
                    return;
                case "DELETE ":
                    if (rel == "")
                        throw new Fault(1008, 400, "The requested resource was not found or is not valid.");
                    if (isDir && Directory.EnumerateFileSystemEntries(local).Any())
                        throw new Fault(1023, 400, "The directory you are attempting to delete is not empty.");
                    if (isDir) Directory.Delete(local); else File.Delete(local);
                    ids.Remove(rel);
                    return;
            }
            throw new Fault(1002, 400, "One or more arguments in the request was invalid.");
        }

        // The namespace path (relative to root; "" the root) that a request path names.
        string Resolve(string rawPath)
        {
            string rel;
            if (rawPath.StartsWith("/rest/namespace/") || rawPath == "/rest/namespace")
                rel = Uri.UnescapeDataString(rawPath.Substring("/rest/namespace".Length)).TrimStart('/');
            else if (rawPath.StartsWith("/rest/objects/"))
            {
                string id = rawPath.Substring("/rest/objects/".Length);
                rel = ids.Where(p => p.Value == id).Select(p => p.Key).FirstOrDefault();
                if (rel == null)
                    throw new Fault(1003, 404, "The requested object was not found.");
            }
            else
                throw new Fault(1002, 400, "One or more arguments in the request was invalid.");
            string full = Path.GetFullPath(Path.Combine(root, rel));
            if (full != root && !full.StartsWith(root + "/"))
                throw new Fault(1008, 400, "The requested resource was not found or is not valid.");
            return rel;
        }

        string Id(string rel)
        {
            string id;
            if (!ids.TryGetValue(rel, out id))
                ids[rel] = id = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 12);
            return id;
        }

        IEnumerable<KeyValuePair<string, string>> SystemMetadata(string rel)
        {
            string local = Path.Combine(root, rel.TrimEnd('/'));
            bool dir = rel == "" || rel.EndsWith("/");
            FileSystemInfo info = dir ? (FileSystemInfo)new DirectoryInfo(local) : new FileInfo(local);
            Func<DateTime, string> time = t => t.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ");
            return new Dictionary<string, string>
            {
                { "atime", time(info.LastAccessTimeUtc) }, { "mtime", time(info.LastWriteTimeUtc) }, { "ctime", time(info.LastWriteTimeUtc) },
                { "itime", time(info.CreationTimeUtc) }, { "type", dir ? "directory" : "regular" }, { "uid", uid.Split('/').Last() },
                { "gid", "apache" }, { "objectid", Id(rel) }, { "size", dir ? "0" : ((FileInfo)info).Length.ToString() },
                { "nlink", "1" }, { "policyname", "default" }
            };
        }

        // A directory's entries in name order, from the entry the token names, at most x-emc-limit of them;
        // x-emc-token then names the next entry (its UTF-8 bytes in hex).
        void List(HttpListenerRequest request, HttpListenerResponse response, string rel, string local)
        {
            var names = Directory.EnumerateFileSystemEntries(local).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToList();
            string token = request.Headers["x-emc-token"];
            if (token != null)
            {
                string from = Encoding.UTF8.GetString(Enumerable.Range(0, token.Length / 2).Select(i => Convert.ToByte(token.Substring(2 * i, 2), 16)).ToArray());
                names = names.SkipWhile(n => string.CompareOrdinal(n, from) < 0).ToList();
            }
            int limit;
            if (int.TryParse(request.Headers["x-emc-limit"], out limit) && limit > 0 && names.Count > limit)
            {
                response.Headers["x-emc-token"] = string.Concat(Encoding.UTF8.GetBytes(names[limit]).Select(c => c.ToString("x2")));
                names = names.Take(limit).ToList();
            }
            bool meta = request.Headers["x-emc-include-meta"] == "1";
            Write(response, new XElement(Cos + "ListDirectoryResponse", new XElement(Cos + "DirectoryList", names.Select(name =>
            {
                string entry = rel + name + (Directory.Exists(Path.Combine(local, name)) ? "/" : "");
                // No user metadata is kept, because create ignores x-emc-meta and UserMetadataList
                // is always empty, whereas the real service stores the user metadata it is sent
                // and returns it.
                return new XElement(Cos + "DirectoryEntry",
                    new XElement(Cos + "ObjectID", Id(entry)),
                    new XElement(Cos + "FileType", entry.EndsWith("/") ? "directory" : "regular"),
                    new XElement(Cos + "Filename", name),
                    meta ? new XElement(Cos + "SystemMetadataList", SystemMetadata(entry).Select(m =>
                        new XElement(Cos + "Metadata", new XElement(Cos + "Name", m.Key), new XElement(Cos + "Value", m.Value)))) : null,
                    meta ? new XElement(Cos + "UserMetadataList") : null);
            }))));
        }

        static void Write(HttpListenerResponse response, XElement reply)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            response.ContentType = "text/xml; charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
