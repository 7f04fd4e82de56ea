// Stand-in for the outside ShareFile REST service (https://<subdomain>.sharefile.com/rest/...) as 004
// ShareFileLib calls it: getAuthID.aspx (username and password headers; answers the authid, or a text
// with ERROR), folder.aspx and file.aspx (op=get/list/create/delete/rename/upload/download with authid
// and path, id or folderid; answers <response><error/><errorMessage/><value/></response>), and the
// upload and download addresses it hands out (a multipart POST with the field File1; a GET of the
// stored bytes). Each subdomain's items are real files and folders under DIR/<subdomain>.
// Usage: mono ShareFileStandIn.exe http://127.0.0.1:18095/ DIR subdomain:username:password ...
// (Clients reach it through Redirect, which keeps the host as the first path segment.)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace ShareFileStandIn
{
    class Program
    {
        static string dataFolder;
        static readonly HashSet<string> accounts = new HashSet<string>();                       // subdomain:username:password
        static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();    // authid -> subdomain
        static readonly Dictionary<string, string> ids = new Dictionary<string, string>();       // item id -> full path
        static readonly Dictionary<string, string> transfers = new Dictionary<string, string>(); // upload/download key -> full path

        static void Main(string[] args)
        {
            dataFolder = Path.GetFullPath(args[1]);
            accounts.UnionWith(args.Skip(2));
            var listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("listening on " + args[0]);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    string answer;
                    try { answer = Answer(context); }
                    catch (Exception e) { answer = Error(e.Message); }
                    if (answer != null)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(answer);
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                    context.Response.Close();
                }
                catch (Exception e) { Console.WriteLine(e.Message); }
            }
        }

        static string Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] segments = request.Url.AbsolutePath.Trim('/').Split('/');
            string page = segments[segments.Length - 1];
            string target;
            if (segments[0] == "upload" && transfers.TryGetValue(page, out target))
            {
                transfers.Remove(page);
                File.WriteAllBytes(target, FormFile(request));
                return "OK";
            }
            if (segments[0] == "download" && transfers.TryGetValue(page, out target))
            {
                transfers.Remove(page);
                using (FileStream file = File.OpenRead(target)) file.CopyTo(context.Response.OutputStream);
                return null;
            }

            string subdomain = segments[0].Split('.')[0];
            if (page == "getAuthID.aspx")
            {
                if (!accounts.Contains(subdomain + ":" + request.Headers["username"] + ":" + request.Headers["password"]))
                    return "ERROR: invalid username or password";
                string token = Guid.NewGuid().ToString("N");
                tokens[token] = subdomain;
                return token;
            }
            string owner;
            if (!tokens.TryGetValue(request.QueryString["authid"] ?? "", out owner) || owner != subdomain)
                return Error("invalid authid");

            string root = Path.Combine(dataFolder, subdomain);
            Directory.CreateDirectory(root);
            string op = request.QueryString["op"], name = request.QueryString["name"];
            string id = request.QueryString["id"] ?? request.QueryString["folderid"];
            string path = id == null ? Path.Combine(root, (request.QueryString["path"] ?? "").Trim('/')) : ids.TryGetValue(id, out target) ? target : "";
            bool folder = page == "folder.aspx";
            if (!(folder || op == "upload" ? Directory.Exists(path) : File.Exists(path)) || !path.StartsWith(root))
                return Error((folder ? "folder" : "file") + " not found");

            string key = Guid.NewGuid().ToString("N");
            string address = request.Url.GetLeftPart(UriPartial.Authority);
            switch (op)
            {
                case "get":
                    return Value(folder ? Id(path) : Item(path));
                case "list":
                    return Value(string.Concat(Directory.GetFileSystemEntries(path).Select(Item)));
                case "create":
                    return Value(Id(Directory.CreateDirectory(Path.Combine(path, name)).FullName));
                case "delete":
                    if (folder) Directory.Delete(path, true); else File.Delete(path);
                    return Reply(false, "");
                case "rename":
                    string renamed = Path.Combine(Path.GetDirectoryName(path), name);
                    if (folder) Directory.Move(path, renamed); else File.Move(path, renamed);
                    foreach (string known in ids.Keys.ToList())
                        if (ids[known] == path || ids[known].StartsWith(path + "/")) ids[known] = renamed + ids[known].Substring(path.Length);
                    return Value(Id(renamed));
                case "upload":
                    transfers[key] = Path.Combine(path, request.QueryString["filename"]);
                    return Value(address + "/upload/" + key);
                case "download":
                    transfers[key] = path;
                    return Value(address + "/download/" + key);
            }
            return Error("unknown op " + op);
        }

        // The bytes of the form field File1 in a multipart/form-data body.
        static byte[] FormFile(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            byte[] bytes = body.ToArray();
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(bytes); // one char per byte
            string boundary = "--" + request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + 9).Trim('"');
            for (int start = text.IndexOf(boundary); start >= 0; start = text.IndexOf(boundary, start + boundary.Length))
            {
                int headerEnd = text.IndexOf("\r\n\r\n", start);
                int end = text.IndexOf("\r\n" + boundary, headerEnd + 4);
                if (headerEnd < 0 || end < 0) break;
                if (Regex.IsMatch(text.Substring(start, headerEnd - start), "\\bname=\"?File1\"?(;|\r|$)"))
                    return bytes.Skip(headerEnd + 4).Take(end - headerEnd - 4).ToArray();
            }
            throw new InvalidDataException("the form has no field File1");
        }

        static string Id(string path)
        {
            string id = ids.FirstOrDefault(pair => pair.Value == path).Key;
            if (id == null) ids[id = Guid.NewGuid().ToString("N")] = path;
            return id;
        }

        static string Item(string path)
        {
            bool isFolder = Directory.Exists(path);
            string name = SecurityElement.Escape(Path.GetFileName(path));
            return "<item><id>" + Id(path) + "</id><type>" + (isFolder ? "folder" : "file") + "</type><displayname>" + name
                + "</displayname><size>" + (isFolder ? 0 : new FileInfo(path).Length) + "</size><creationdate>"
                + File.GetLastWriteTimeUtc(path).ToString("o") + "</creationdate><filename>" + name + "</filename></item>";
        }

        static string Reply(bool error, string content)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><response><error>" + (error ? "true" : "false") + "</error>" + content + "</response>";
        }

        static string Error(string message) { return Reply(true, "<errorMessage>" + SecurityElement.Escape(message) + "</errorMessage>"); }

        static string Value(string content) { return Reply(false, "<value>" + content + "</value>"); }
    }
}
