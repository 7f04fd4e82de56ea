// Stands in for the Brasavex storage service, the outside cloud that the 020 GartaZo SDK (and
// through it 003, gladbrasavex) talks to. It answers the SDK's form POSTs to /ws/<Area>/<Cmd>.ashx
// with <Response><ResponseCode>..</ResponseCode>..</Response> as the SDK parses it, takes uploads at
// upload.ashx and serves download links, keeping the files under ROOT/<appName>/<userName>/.
// Paths starting with "//" are //appName/userName/...; others are relative to the session's user.
// An account given on the command line is a master account: it makes child accounts (kept with
// their limits and notes while the stand-in runs) and acts on their files, as the SDK's
// impersonation does. The SDK's own uploader posts over https to the upload node: a second
// listener on a free port, with a certificate made at start (written to ROOT/upload.cer).
// Usage: mono Brasavex.exe ROOT PORT appKey:appName:userName:password ...   (binds 127.0.0.1 only)
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Mono.Security.Interface;
using Mono.Security.X509;

namespace Brasavex
{
    public class Server : IDisposable
    {
        class Fault : Exception
        {
            public readonly int Code;
            public Fault(int code, string message) : base(message) { Code = code; }
        }

        class Account
        {
            public string AppKey, AppName, User, Password, Parent, Notes = "";
            public readonly Dictionary<string, long> Limits = new Dictionary<string, long>();
            public string Id { get { return AppName + "/" + User; } }
        }

        // A session ('S', Target = "app/user"), upload ('U', same) or download ('D', Target = local file).
        class Grant { public char Kind; public string Target; public DateTime Expires; }

        // The limits SetAccountLimits takes; StorageAmount (bytes, 0 for no limit) is held to at upload.
        static readonly string[] LimitFeatures = { "StorageAmount", "DownloadBandwidthAmount", "FileSizeDownloadLimit", "UploadBandwidthAmount" };

        // A session ends 20 minutes after its last command, or at Logout.
        static readonly TimeSpan SessionLifetime = TimeSpan.FromMinutes(20);

        readonly string root, host;
        readonly List<Account> accounts;
        readonly HashSet<string> hosted = new HashSet<string>();
        readonly HttpListener listener = new HttpListener();
        HttpListener tls;
        string tlsHost;
        readonly Dictionary<string, Grant> grants = new Dictionary<string, Grant>();
        readonly Dictionary<string, Dictionary<string, string>> metadata = new Dictionary<string, Dictionary<string, string>>();

        // The https upload node's certificate, made at Start.
        public X509Certificate2 Certificate { get; private set; }

        public Server(string root, int port, IEnumerable<string> accounts)
        {
            this.root = Path.GetFullPath(root).TrimEnd('/');
            this.host = "127.0.0.1:" + port;
            this.accounts = accounts.Select(a => a.Split(new[] { ':' }, 4))
                .Select(a => new Account { AppKey = a[0], AppName = a[1], User = a[2], Password = a[3] }).ToList();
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
            var rsa = new RSACryptoServiceProvider(2048);
            var builder = new X509CertificateBuilder(3) { SerialNumber = Guid.NewGuid().ToByteArray(), IssuerName = "CN=127.0.0.1",
                SubjectName = "CN=127.0.0.1", NotBefore = DateTime.UtcNow.AddDays(-1), NotAfter = DateTime.UtcNow.AddYears(1), SubjectPublicKey = rsa, Hash = "SHA256" };
            var pkcs12 = new PKCS12 { Password = "upload" };
            pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(rsa)));
            pkcs12.AddPkcs8ShroudedKeyBag(rsa);
            Certificate = new X509Certificate2(pkcs12.GetBytes(), "upload");
            System.IO.File.WriteAllBytes(Path.Combine(root, "upload.cer"), Certificate.RawData);
            tls = MonoTlsProviderFactory.CreateHttpListener(Certificate);
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            tlsHost = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            tls.Prefixes.Add("https://" + tlsHost + "/");
            foreach (var each in new[] { listener, tls })
            {
                var serving = each;
                serving.Start();
                new Thread(() =>
                {
                    while (serving.IsListening)
                    {
                        HttpListenerContext context;
                        try { context = serving.GetContext(); } catch (Exception) { return; }
                        ThreadPool.QueueUserWorkItem(_ => Handle(context));
                    }
                }) { IsBackground = true }.Start();
            }
            return this;
        }

        public void Dispose() { listener.Close(); tls.Close(); }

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
                Account account;
                lock (accounts)
                {
                    if (!accounts.Any(a => a.AppKey == form["appKey"]))
                        throw new Fault(65004, "Application key is invalid.");
                    account = accounts.FirstOrDefault(a => a.AppKey == form["appKey"] && a.User == form["userName"] && a.Password == form["password"]);
                }
                if (account == null)
                    throw new Fault(65012, "Invalid User Name / Password.");
                Directory.CreateDirectory(Path.Combine(root, account.Id));
                reply.Add(new XElement("SessionToken", NewGrant('S', account.Id, SessionLifetime)));
                return reply;
            }
            Grant session = Find(form["sessionToken"], 'S');
            if (session == null)
                throw new Fault(80006, "Invalid session token.");
            session.Expires = DateTime.UtcNow + SessionLifetime;
            Account me, child;
            lock (accounts)
                me = accounts.Single(a => a.Id == session.Target);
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
                        if (IsAccountRoot(local))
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
                    if (IsAccountRoot(renamed.FullName))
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
                case "GetUploadNode":
                    reply.Add(new XElement("GetUploadNode", new XElement("IPAddress", tlsHost),
                        new XElement("AccessToken", NewGrant('U', session.Target, SessionLifetime))));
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
                case "Sideload":
                    string into = Local(session, form["destFilePath"]);
                    Fault failed = null;
                    try
                    {
                        byte[] fetched = new WebClient().DownloadData(form["targetURL"]);
                        Directory.CreateDirectory(Path.GetDirectoryName(into));
                        System.IO.File.WriteAllBytes(into, fetched);
                    }
                    catch (Exception e)
                    {
                        failed = new Fault(70120, "There was an error during sideload: " + e.Message);
                    }
                    if (!string.IsNullOrEmpty(form["callbackURL"]))
                        try
                        {
                            new WebClient().UploadValues(form["callbackURL"], new NameValueCollection {
                                { "destFilePath", form["destFilePath"] }, { "ResponseCode", (failed == null ? 0 : failed.Code).ToString() } });
                        }
                        catch (WebException) { }
                    if (failed != null)
                        throw failed;
                    break;
                case "CreateHostedItem":
                case "RemoveHostedItem":
                    string shared = Existing(Local(session, form["sharePath"]), ' ').FullName;
                    lock (hosted)
                    {
                        if (name == "CreateHostedItem" && !hosted.Add(shared))
                            throw new Fault(70012, "This item is already shared.");
                        if (name == "RemoveHostedItem" && !hosted.Remove(shared))
                            throw new Fault(70013, "Specified path is not shared.");
                    }
                    break;
                case "ListHostedItems":
                    string mine = Path.Combine(root, me.Id);
                    lock (hosted)
                        reply.Add(Page(hosted.Where(h => h.StartsWith(mine + "/") && (System.IO.File.Exists(h) || Directory.Exists(h))).OrderBy(h => h, StringComparer.Ordinal), form)
                            .Select(h => new XElement("HostedItem", new XElement("IsFile", System.IO.File.Exists(h)), new XElement("SharePath", h.Substring(mine.Length)))));
                    break;
                case "CreateChildAccount":
                    string userName = form["userName"];
                    if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(form["password"]))
                        throw new Fault(100, "A required parameter is missing in the request.");
                    if (userName.IndexOfAny("#%?+/\\".ToCharArray()) >= 0 || userName.Trim('.').Length == 0)
                        throw new Fault(65105, "User name cannot contain invalid characters: #%?+");
                    lock (accounts)
                    {
                        if (accounts.Any(a => a.AppName == me.AppName && a.User == userName))
                            throw new Fault(65006, "User Name is not unique under specified AppID.");
                        accounts.Add(new Account { AppKey = me.AppKey, AppName = me.AppName, User = userName, Password = form["password"], Parent = me.Id });
                    }
                    Directory.CreateDirectory(Path.Combine(root, me.AppName, userName));
                    break;
                case "DeleteChildAccount":
                    child = Child(me, form["userName"]);
                    lock (accounts)
                        accounts.Remove(child);
                    lock (grants)
                        foreach (var token in grants.Where(g => g.Value.Target == child.Id).Select(g => g.Key).ToList())
                            grants.Remove(token);
                    Directory.Delete(Path.Combine(root, child.Id), true);
                    break;
                case "ListChildAccounts":
                    lock (accounts)
                        reply.Add(Page(accounts.Where(a => a.Parent == me.Id).Select(a => a.User).OrderBy(u => u, StringComparer.Ordinal), form)
                            .Select(u => new XElement("Account", u)));
                    break;
                case "SetAccountLimits":
                    child = Child(me, form["userName"]);
                    foreach (string feature in LimitFeatures.Where(f => form[f] != null))
                    {
                        long amount;
                        if (!long.TryParse(form[feature], out amount))
                            throw new Fault(101, "Invalid parameter: " + feature);
                        lock (child.Limits)
                            child.Limits[feature] = amount;
                    }
                    break;
                case "GetAccountLimits":
                    child = Child(me, form["userName"]);
                    lock (child.Limits)
                        reply.Add(child.Limits.Select(l => new XElement("Limit", new XElement("Type", l.Key), new XElement("Value", l.Value))));
                    break;
                case "SetAccountNotes":
                    child = Child(me, form["userName"]);
                    try { XElement.Parse(form["xmlNotes"] ?? ""); }
                    catch (System.Xml.XmlException) { throw new Fault(101, "Invalid parameter: xmlNotes"); }
                    child.Notes = form["xmlNotes"];
                    break;
                case "GetAccountNotes":
                    reply.Add(new XElement("GetAccountNotes", HttpUtility.UrlEncode(Child(me, form["userName"]).Notes)));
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
            string owner = string.Join("/", dest.Substring(root.Length + 1).Split('/').Take(2));
            long limit, used = new DirectoryInfo(Path.Combine(root, owner)).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            lock (accounts)
                accounts.Single(a => a.Id == owner).Limits.TryGetValue("StorageAmount", out limit);
            if (limit > 0 && used + uploads.Sum(u => (long)u.Value.Length) > limit)
                throw new Fault(80021, "You have exceeded your storage space.");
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
            // A master account reaches its child accounts' files by their absolute paths.
            string target = grant.Target;
            if (path.StartsWith("//"))
            {
                var parts = path.Substring(2).Split(new[] { '/' }, 3);
                target = parts.Length < 2 ? "" : parts[0] + "/" + parts[1];
                lock (accounts)
                    if (target != grant.Target && !accounts.Any(a => a.Id == target && a.Parent == grant.Target))
                        throw new Fault(80003, "Access denied.");
                path = parts.Length > 2 ? parts[2] : "";
            }
            var segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (segments.Any(s => s == "." || s == ".." || s.Contains('\\')))
                throw new Fault(70102, "Path contains one or more invalid characters.");
            return Path.Combine(new[] { root, target }.Concat(segments).ToArray());
        }

        bool IsAccountRoot(string local) { return Path.GetDirectoryName(Path.GetDirectoryName(local)) == root; }

        // The child account of the master account me by that user name.
        Account Child(Account me, string userName)
        {
            lock (accounts)
                return accounts.FirstOrDefault(a => a.Parent == me.Id && a.User == userName)
                    ?? throw new Fault(65103, "User Name not found under specified AppID.");
        }

        static IEnumerable<T> Page<T>(IEnumerable<T> items, NameValueCollection form)
        {
            int pageNumber, pageSize;
            if (!int.TryParse(form["pageNumber"], out pageNumber) || pageNumber < 1)
                pageNumber = 1;
            if (!int.TryParse(form["pageSize"], out pageSize) || pageSize < 1)
                pageSize = 100;
            return items.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList();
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
