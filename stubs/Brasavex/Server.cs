// Stands in for the Brasavex storage service, the outside cloud that the 020 GartaZo SDK (and
// through it 003, gladbrasavex) talks to. It answers the SDK's form POSTs to /ws/<Area>/<Cmd>.ashx
// with <Response><ResponseCode>..</ResponseCode>..</Response> as the SDK parses it, takes uploads at
// upload.ashx and serves download links, keeping the files under ROOT/<appName>/<userName>/.
// Paths starting with "//" are //appName/userName/...; others are relative to the session's user.
// Usage: mono Brasavex.exe ROOT PORT appKey:appName:userName:password ...   (binds 127.0.0.1 only)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;

namespace Brasavex
{
    public class Server : IDisposable
    {
        class Fault : Exception
        {
            public readonly int Code;
            public Fault(int code, string message) : base(message) { Code = code; }
        }

        // A session ('S', Target = "app/user"), upload ('U', same) or download ('D', Target = local file).
        class Grant { public char Kind; public string Target; public DateTime Expires; }

        // A session ends 20 minutes after its last command, or at Logout.
        static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(20);

        readonly string root, host;
        readonly string[][] accounts;
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        readonly Dictionary<string, Dictionary<string, string>> metadata = new Dictionary<string, Dictionary<string, string>>();

        public Server(string root, int port, IEnumerable<string> accounts)
        {
            this.root = Path.GetFullPath(root).TrimEnd('/');
            this.host = "127.0.0.1:" + port;
            this.accounts = accounts.Select(a => a.Split(new[] { ':' }, 4)).ToArray();
            listener.Prefixes.Add("http://" + host + "/");
        }

        public static void Main(string[] args)
        {
            new Server(args[0], int.Parse(args[1]), args.Skip(2)).Start();
            Thread.Sleep(Timeout.Infinite);
        }

        public Server Start()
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
            return this;
        }

        public void Dispose() { listener.Close(); }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            XElement reply;
            try
            {
                if (path.StartsWith("/dl/"))
                {
                    Download(context, path.Split('/')[2]);
                    return;
                }
                byte[] body = ReadAll(request.InputStream);
                if (path.EndsWith("/upload.ashx", StringComparison.OrdinalIgnoreCase))
                    reply = Upload(request, body);
                else if (path.StartsWith("/ws/"))
                    reply = Command(Path.GetFileNameWithoutExtension(path), HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
                else
                    throw new Fault(161, "Invalid URL.");
            }
            catch (Exception e)
            {
                var fault = e as Fault ?? new Fault(85001, "Unable to access storage: " + e.Message);
                reply = new XElement("Response", new XElement("ResponseCode", fault.Code), new XElement("ErrorMessage", fault.Message));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        XElement Command(string name, NameValueCollection form)
        {
            var reply = new XElement("Response", new XElement("ResponseCode", 0));
            if (name == "Login")
            {
                var account = accounts.FirstOrDefault(a => a[0] == form["appKey"]);
                if (account == null)
                    throw new Fault(65004, "Application key is invalid.");
                account = accounts.FirstOrDefault(a => a[0] == form["appKey"] && a[2] == form["userName"] && a[3] == form["password"]);
                if (account == null)
                    throw new Fault(65012, "Invalid User Name / Password.");
                Directory.CreateDirectory(Path.Combine(root, account[1], account[2]));
                reply.Add(new XElement("SessionToken", NewGrant('S', account[1] + "/" + account[2], SessionLifetime)));
                return reply;
            }
            Grant session = Find(form["sessionToken"], 'S');
            if (session == null)
                throw new Fault(80006, "Invalid session token.");
            session.Expires = DateTime.UtcNow + SessionLifetime;
            string userRoot = Path.Combine(root, session.Target);
            switch (name)
            {
                case "Logout":
                    lock (grants) grants.Remove(form["sessionToken"]);
                    break;
                case "ListFolder":
                    reply.Add(ListFolder(Local(session, form["folderPath"]), form));
                    break;
                case "CreateFolders":
                    foreach (string local in Locals(session, form, "folderPath"))
                    {
                        if (Directory.Exists(local) || System.IO.File.Exists(local))
                            throw new Fault(70008, "Folder already exists.");
                        Directory.CreateDirectory(local);
                    }
                    break;
                case "DeleteFolders":
                case "DeleteFiles":
                    bool folders = name == "DeleteFolders";
                    foreach (string local in Locals(session, form, folders ? "folderPath" : "filePath"))
                    {
                        Existing(local, folders ? 'D' : 'F');
                        if (local == userRoot)
                            throw new Fault(80003, "Access denied.");
                        if (folders) Directory.Delete(local, true); else System.IO.File.Delete(local);
                        SetMetadata(local, null);
                    }
                    break;
                case "CopyFolders":
                case "MoveFolders":
                case "CopyFiles":
                case "MoveFiles":
                    string dest = Existing(Local(session, form["destFolderPath"]), 'D').FullName;
                    bool ofFolders = name.EndsWith("Folders");
                    foreach (string local in Locals(session, form, ofFolders ? "srcFolderPath" : "srcFilePath"))
                    {
                        var item = Existing(local, ofFolders ? 'D' : 'F');
                        string target = Path.Combine(dest, item.Name);
                        // A move into the folder that holds the item leaves it there (003 then renames
                        // it); a copy onto itself is refused.
                        if (target == local && name.StartsWith("Move"))
                            continue;
                        if (target == local || (ofFolders && target.StartsWith(local + "/")))
                            throw new Fault(70004, "Folder/File already exists.");
                        if (name.StartsWith("Copy")) Copy(item, target); else Move(item, target);
                    }
                    break;
                case "RenameFolder":
                case "RenameFile":
                    bool folder = name == "RenameFolder";
                    var renamed = Existing(Local(session, form[folder ? "folderPath" : "filePath"]), folder ? 'D' : 'F');
                    string newName = form[folder ? "newFolderName" : "newFileName"] ?? "";
                    if (newName.Length == 0 || newName.IndexOfAny(new[] { '/', '\\' }) >= 0 || newName == "..")
                        throw new Fault(70114, "The file/folder name has invalid characters.");
                    if (renamed.FullName == userRoot)
                        throw new Fault(80003, "Access denied.");
                    Move(renamed, Path.Combine(Path.GetDirectoryName(renamed.FullName), newName));
                    break;
                case "GetPathInfo":
                    var info = Existing(Local(session, form["itemPath"]), ' ');
                    reply.Add(new XElement("GetPathInfo",
                        new XElement("IsFile", info is FileInfo),
                        new XElement("SizeBytes", Size(info)),
                        new XElement("CreatedDate", Date(info.CreationTimeUtc)),
                        new XElement("ModifiedDate", Date(info.LastWriteTimeUtc)),
                        Metadata(info)));
                    break;
                case "GetDownloadLinks":
                case "GetOptimalUrls":
                    int seconds;
                    if (!int.TryParse(form["expiration"], out seconds))
                        seconds = 14400;
                    foreach (string local in Locals(session, form, "filePath"))
                    {
                        if (!System.IO.File.Exists(local))
                            throw new Fault(70006, "Path not found.");
                        string token = NewGrant('D', local, TimeSpan.FromSeconds(seconds));
                        reply.Add(new XElement("Download", new XElement("DownloadURL",
                            "http://" + host + "/dl/" + token + "/" + Uri.EscapeDataString(Path.GetFileName(local)))));
                    }
                    break;
                case "GetStorageNode":
                case "GetStorageNodeExtended":
                    reply.Add(new XElement("GetStorageNode", new XElement("UploadHost", host),
                        new XElement("UploadToken", NewGrant('U', session.Target, SessionLifetime))));
                    break;
                case "SetMetadata":
                    string stamped = Existing(Local(session, form["path"]), ' ').FullName;
                    foreach (string pair in form.GetValues("metadata") ?? new string[0])
                    {
                        int colon = pair.IndexOf(':');
                        if (colon <= 0)
                            throw new Fault(70107, "The length of key or value is 0 or exceeds limit of 512.");
                        SetMetadata(stamped, Metadata(stamped).Concat(new[] { new KeyValuePair<string, string>(pair.Substring(0, colon), pair.Substring(colon + 1)) }));
                    }
                    break;
                default:
                    throw new Fault(160, "Invalid Request or operation not supported.");
            }
            return reply;
        }

        XElement ListFolder(string local, NameValueCollection form)
        {
            if (!Directory.Exists(local))
                throw System.IO.File.Exists(local) ? new Fault(70005, "Invalid path: not a folder.") : new Fault(70001, "Specified Folder not found.");
            int pageNumber, pageSize;
            if (!int.TryParse(form["pageNumber"], out pageNumber) || pageNumber < 1)
                pageNumber = 1;
            if (!int.TryParse(form["pageSize"], out pageSize) || pageSize < 1)
                pageSize = 100;
            var dir = new DirectoryInfo(local);
            bool descending = string.Equals(form["sortDescending"], "true", StringComparison.OrdinalIgnoreCase);
            var folders = Sorted(dir.GetDirectories(), form["sortCode"], descending);
            var files = Sorted(dir.GetFiles(), form["sortCode"], descending);
            var page = folders.Concat(files).Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
            return new XElement("ListFolder",
                new XElement("TotalFolderCount", folders.Length),
                new XElement("TotalFileCount", files.Length),
                new XElement("PageFolderCount", page.Count(i => i is DirectoryInfo)),
                new XElement("PageFileCount", page.Count(i => i is FileInfo)),
                page.Select(i => new XElement(i is FileInfo ? "File" : "Folder",
                    new XElement("Name", i.Name),
                    new XElement("Path", "//" + i.FullName.Substring(root.Length + 1)),
                    new XElement("CreatedDate", Date(i.CreationTimeUtc)),
                    Metadata(i),
                    new XElement("FileTags", ""),
                    i is DirectoryInfo
                        ? new object[] { new XElement("FolderCount", ((DirectoryInfo)i).GetDirectories().Length), new XElement("FileCount", ((DirectoryInfo)i).GetFiles().Length) }
                        : new object[] { new XElement("SizeBytes", Size(i)) })));
        }

        static FileSystemInfo[] Sorted(IEnumerable<FileSystemInfo> items, string sortCode, bool descending)
        {
            Func<FileSystemInfo, object> key;
            if (sortCode == "CreatedDate") key = i => i.CreationTimeUtc;
            else if (sortCode == "SizeBytes") key = i => Size(i);
            else if (sortCode == "FileType") key = i => i.Extension.ToLowerInvariant();
            else key = i => i.Name.ToLowerInvariant();
            var sorted = items.OrderBy(key).ThenBy(i => i.Name, StringComparer.Ordinal).ToArray();
            if (descending)
                Array.Reverse(sorted);
            return sorted;
        }

        XElement Upload(HttpListenerRequest request, byte[] body)
        {
            var latin1 = Encoding.GetEncoding(28591);
            string boundary = "--" + Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            var fields = new NameValueCollection(request.QueryString);
            var uploads = new List<KeyValuePair<string, string>>();
            // Part headers are read leniently: folded lines, no space after ';', a full local path as filename.
            foreach (string part in latin1.GetString(body).Split(new[] { boundary }, StringSplitOptions.None).Skip(1))
            {
                int split = part.IndexOf("\r\n\r\n");
                if (split < 0)
                    continue;
                string head = Encoding.UTF8.GetString(latin1.GetBytes(part.Substring(0, split)));
                string content = part.Substring(split + 4);
                if (content.EndsWith("\r\n"))
                    content = content.Substring(0, content.Length - 2);
                var fileName = Regex.Match(head, "filename=\"([^\"]*)\"");
                if (fileName.Success)
                    uploads.Add(new KeyValuePair<string, string>(fileName.Groups[1].Value.Split('/', '\\').Last(), content));
                else
                    fields.Add(Regex.Match(head, "(?<!file)name=\"([^\"]*)\"").Groups[1].Value, Encoding.UTF8.GetString(latin1.GetBytes(content)));
            }
            Grant grant = Find(fields["uploadToken"], 'U');
            if (grant == null)
                throw new Fault(70121, "The upload request was malformed or expired.");
            if (uploads.Count == 0 || uploads.Any(u => u.Key.Length == 0 || u.Key == ".."))
                throw new Fault(100, "A required parameter is missing in the request.");
            string dest = Local(grant, fields["destFolderPath"] ?? "/");
            Directory.CreateDirectory(dest);
            foreach (var upload in uploads)
                System.IO.File.WriteAllBytes(Path.Combine(dest, upload.Key), latin1.GetBytes(upload.Value));
            return new XElement("Response", new XElement("ResponseCode", 0));
        }

        void Download(HttpListenerContext context, string token)
        {
            Grant grant = Find(token, 'D');
            var response = context.Response;
            if (grant == null || !System.IO.File.Exists(grant.Target))
                response.StatusCode = 403;
            else using (var file = System.IO.File.OpenRead(grant.Target))
            {
                response.ContentType = "application/octet-stream";
                response.ContentLength64 = file.Length;
                file.CopyTo(response.OutputStream);
            }
            response.Close();
        }

        // The local path of a service path, kept inside the user's folder of the session or upload.
        string Local(Grant grant, string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new Fault(70101, "Path not given.");
            if (path.StartsWith("//"))
            {
                string prefix = "//" + grant.Target + "/";
                if (!(path + "/").StartsWith(prefix))
                    throw new Fault(80003, "Access denied.");
                path = path.Length > prefix.Length ? path.Substring(prefix.Length) : "";
            }
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s == "." || s == ".." || s.Contains('\\')))
                throw new Fault(70102, "Path contains one or more invalid characters.");
            return Path.Combine(new[] { root, grant.Target }.Concat(segments).ToArray());
        }

        IEnumerable<string> Locals(Grant grant, NameValueCollection form, string key)
        {
            return (form.GetValues(key) ?? new string[0]).Select(p => Local(grant, p)).ToList();
        }

        // The file ('F'), folder ('D') or either (' ') at local, or the service's not-found fault.
        static FileSystemInfo Existing(string local, char kind)
        {
            if (kind != 'D' && System.IO.File.Exists(local))
                return new FileInfo(local);
            if (kind != 'F' && Directory.Exists(local))
                return new DirectoryInfo(local);
            throw kind == 'F' ? new Fault(70002, "Specified file not found.")
                : kind == 'D' ? new Fault(70001, "Specified Folder not found.") : new Fault(70003, "File / Folder not found.");
        }

        void Copy(FileSystemInfo item, string target)
        {
            if (item is FileInfo)
            {
                System.IO.File.Copy(item.FullName, target, true);
                SetMetadata(target, Metadata(item.FullName));
                return;
            }
            Directory.CreateDirectory(target);
            foreach (var child in ((DirectoryInfo)item).GetFileSystemInfos())
                Copy(child, Path.Combine(target, child.Name));
        }

        void Move(FileSystemInfo item, string target)
        {
            if (Directory.Exists(target) || (item is DirectoryInfo && System.IO.File.Exists(target)))
                throw new Fault(70004, "Folder/File already exists.");
            if (item is FileInfo)
            {
                System.IO.File.Delete(target);
                System.IO.File.Move(item.FullName, target);
                SetMetadata(target, Metadata(item.FullName));
                SetMetadata(item.FullName, null);
            }
            else
                Directory.Move(item.FullName, target);
        }

        XElement Metadata(FileSystemInfo item)
        {
            var data = Metadata(item.FullName).ToList();
            if (item is FileInfo)
                using (var md5 = MD5.Create())
                using (var file = System.IO.File.OpenRead(item.FullName))
                    data.Insert(0, new KeyValuePair<string, string>("MD5", BitConverter.ToString(md5.ComputeHash(file)).Replace("-", "").ToLowerInvariant()));
            return new XElement("Metadata", new XElement("Metadata",
                data.Select(d => new XElement("Data", new XAttribute("Key", d.Key), d.Value))));
        }

        IEnumerable<KeyValuePair<string, string>> Metadata(string local)
        {
            lock (metadata)
                return metadata.ContainsKey(local) ? metadata[local].ToList() : new List<KeyValuePair<string, string>>();
        }

        void SetMetadata(string local, IEnumerable<KeyValuePair<string, string>> values)
        {
            lock (metadata)
            {
                metadata.Remove(local);
                if (values != null && values.Any())
                {
                    var map = new Dictionary<string, string>();
                    foreach (var value in values)
                        map[value.Key] = value.Value;
                    metadata[local] = map;
                }
            }
        }

        string NewGrant(char kind, string target, TimeSpan lifetime)
        {
            string token = Guid.NewGuid().ToString("N");
            lock (grants)
                grants[token] = new Grant { Kind = kind, Target = target, Expires = DateTime.UtcNow + lifetime };
            return token;
        }

        Grant Find(string token, char kind)
        {
            lock (grants)
            {
                Grant grant;
                if (token == null || !grants.TryGetValue(token, out grant) || grant.Kind != kind)
                    return null;
                if (grant.Expires > DateTime.UtcNow)
                    return grant;
                grants.Remove(token);
                return null;
            }
        }

        static long Size(FileSystemInfo item) { return item is FileInfo ? ((FileInfo)item).Length : 0; }

        static string Date(DateTime utc) { return utc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture); }

        static byte[] ReadAll(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
