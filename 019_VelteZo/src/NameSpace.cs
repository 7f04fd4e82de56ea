/*
 * Serves the namespace's REST operations through WCF, with each call building its own identity
 * from the x-glad request headers. A file operation resolves its path through FileSysUserCache
 * into a descriptor that names the storage, the path inside it and the caller's rights, then
 * forwards to that storage with a WcfClientLibStorage built from the descriptor. Storage() is the
 * shared gate: when it returns null it also gives a FAILED_REASON, which Fail<T> turns into a
 * failed result of the operation's type. Changes that succeed are reported through Changed() to
 * FireDomainNotification. User, share and quota calls go to a UserMgmtLib carrying the same
 * headers, and many of them then invalidate cached user objects. File descriptions, comments and
 * locks are kept as ClusterSettings of the storage owner, keyed by resolved path, and earlier file
 * versions are stored as copies under VersionFolder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using user;

namespace VelteZo
{
    /// <summary>
    /// The namespace service (INameSpace), served at /namespace/n.svc/ and /localstor/n.svc/. A
    /// file operation resolves its path (x-glad-altpath wins, as with the storage services) to
    /// the caller's storage through FileSysUserCache and goes on to that storage service with the
    /// resolved descriptor; user, quota, storage and share operations go on to user management
    /// through UserMgmtLib. The storage operations keep the storage services' templates.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class NameSpace : INameSpace
    {
        /// <summary>
        /// ReadTicket accepts decrypted text only when it splits on newlines into exactly five
        /// fields and the first one equals this value. Changing it rejects every ticket issued
        /// before the change.
        /// </summary>
        const string RawTicketPrefix = "RTK";

        /// <summary>Where ChangeManager writes the hourly change logs (yyyy_MM_dd_HH).</summary>
        const string ChangeLogFolder = "224C2C35-44DC-4E23-8F5E-E948AC746C6D/";

        /// <summary>The search folder: its listing holds the caller's matches for x-glad-filter.</summary>
        const string SearchFolder = "4A1ADDAD-93CF-4F43-A7F3-D1036A522665";

        /// <summary>
        /// Returns null when the header is absent, and callers handle that with IsNullOrEmpty,
        /// TryParse or ??. It only works inside a web operation, because
        /// WebOperationContext.Current is null anywhere else.
        /// </summary>
        static string Header(string Name)
        {
            return WebOperationContext.Current.IncomingRequest.Headers[Name];
        }

        /// <summary>
        /// Every authenticated path starts from this header. It is read again on each call and is
        /// never stored per request.
        /// </summary>
        static string Token()
        {
            return Header("x-glad-token");
        }

        static string RequestPath(string DefaultPath)
        {
            // A non-empty x-glad-altpath, URL-decoded, replaces the template path, and a null
            // template path becomes "". For example, template "docs/a.txt" with the header
            // "%2Fother%2Fb.txt" yields "other/b.txt".
            string alt = HttpUtility.UrlDecode(Header("x-glad-altpath"));
            // Leading slashes are trimmed so that "/a/b" and "a/b" resolve to the same descriptor,
            // and so that the comparison with SearchFolder in Dir matches either form.
            return (string.IsNullOrEmpty(alt) ? DefaultPath ?? "" : alt).TrimStart('/');
        }

        /// <summary>
        /// The caller's user, or Guid.Empty when the token is missing or names no live user.
        /// </summary>
        static Guid Caller()
        {
            // Each call asks WebServiceLib again and nothing is cached, so Storage and Search can
            // each validate the same token more than once in one request.
            GuidResult gr = WebServiceLib.GetUserIdByIdentityToken(Token());
            return gr.Success ? gr.Guid : Guid.Empty;
        }

        static UserMgmtLib UserMgmt()
        {
            // A new UserMgmtLib is built for each call, so the caller's token, system token and
            // the two size headers travel with every user-management request. Headers that are
            // absent are passed on as null.
            UserMgmtLib lib = new UserMgmtLib();
            lib.x_glad_token = Token();
            lib.x_glad_sys_token = Header("x-glad-systok");
            lib.x_glad_size = Header("x-glad-size");
            lib.x_glad_original_size = Header("x-glad-original-size");
            return lib;
        }

        static T Fail<T>(FAILED_REASON Reason) where T : Result, new()
        {
            // The "f" format writes the enum member's name, so FAILED_REASON.TOKEN_NULL becomes
            // the Reason string "TOKEN_NULL". All other fields keep the defaults of T's
            // parameterless constructor.
            return new T { Success = false, Reason = Reason.ToString("f") };
        }

        /// <summary>
        /// A client of the storage that Path resolves to for the caller, or null with the reason.
        /// </summary>
        static WcfClientLibStorage Storage(string Path, bool ForWrite, out FileSysObjectDescriptor fsd, out FAILED_REASON Reason)
        {
            // fsd is null after a token failure and non-null after a rights failure, because it is
            // assigned before the rights test. GetFolderPermFlag depends on that difference.
            fsd = null;
            string token = Token();
            // Reason is set before each check, so a null return carries the reason of the first
            // check that failed: missing token, token with no live user, unresolvable path, then
            // missing rights.
            Reason = FAILED_REASON.TOKEN_NULL;
            if (string.IsNullOrEmpty(token))
                return null;
            // Caller() reads the token header again instead of using the local variable. The value
            // is the same within one request.
            Reason = FAILED_REASON.INVALID_TOKEN;
            if (Caller() == Guid.Empty)
                return null;
            // ForWrite goes to the cache along with the path, so resolving for a write can give
            // different rights or a different target than resolving for a read.
            fsd = FileSysUserCache.GetStorageDescriptor(Path, token, ForWrite);
            Reason = FAILED_REASON.STORAGE_CONFIG_NOT_COMPLETED;
            if (fsd == null)
                return null;
            // Worked cases: a read with CanRead false fails with ACCESS_DENIED_READ. A write with
            // CanRead true and CanWrite false fails with ACCESS_DENIED_WRITE. A write with CanRead
            // false also fails with ACCESS_DENIED_WRITE, because writes need both rights.
            Reason = ForWrite ? FAILED_REASON.ACCESS_DENIED_WRITE : FAILED_REASON.ACCESS_DENIED_READ;
            if (!fsd.CanRead || ForWrite && !fsd.CanWrite)
                return null;
            // The client is bound to the caller's token, the resolved storage's config XML and the
            // resolved domain. The home storage's config and the size headers are attached so the
            // storage call sees the same sizes the caller sent.
            WcfClientLibStorage client = new WcfClientLibStorage(token, fsd.ResolvedGsd.RawXml, fsd.ResolvedDomainId);
            client.x_glad_homeconfig = fsd.ResolvedGsdHome.RawXml;
            client.x_glad_size = Header("x-glad-size");
            client.x_glad_original_size = Header("x-glad-original-size");
            return client;
        }

        /// <summary>
        /// Runs Op on the storage Path resolves to for writing, with the resolved path, and reports
        /// the change to the user's domain when it succeeds.
        /// </summary>
        static Result Change(string Path, FileSysOperationType OpType, string Desc, Func<WcfClientLibStorage, string, Result> Op)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // The path goes through RequestPath, so x-glad-altpath applies to every change
            // operation. Write access is always required.
            WcfClientLibStorage client = Storage(RequestPath(Path), true, out fsd, out reason);
            if (client == null)
                return Fail<Result>(reason);
            // Op receives the storage-side ResolvedPath, never the user-facing path. A failed
            // result is returned as is and raises no notification.
            Result r = Op(client, fsd.ResolvedPath);
            if (r.Success)
                Changed(fsd, OpType, Desc);
            return r;
        }

        static void Changed(FileSysObjectDescriptor fsd, FileSysOperationType OpType, string Desc)
        {
            // Any exception from the notification is swallowed, so a storage change that already
            // completed still reports success to the caller.
            try
            {
                FileSysUserCache.FireDomainNotification(fsd.UserId, OpType, fsd, Desc);
            }
            catch (Exception)
            {
            }
        }

        #region IStorageService
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            // HttpContext.Current exists only when the service runs in ASP.NET compatibility mode.
            // The class attribute allows that mode but does not require it.
            return "Hello World @" + HttpContext.Current.Request.Url + " @ INameSpace";
        }

        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            // value takes the rest of the path, and folder is bound from the query string as a
            // bool.
            return string.Format("You entered: {0}, {1}", value, folder);
        }

        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(string path, bool folderonly)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // The path is settled before the search check, so x-glad-altpath can also point at the
            // search folder.
            path = RequestPath(path);
            string filter = Header("x-glad-filter");
            // Search runs only when the trimmed path equals SearchFolder exactly and a filter is
            // present. Without a filter, that folder is listed like any other path.
            if (path == SearchFolder && !string.IsNullOrEmpty(filter))
                return Search(filter);
            WcfClientLibStorage client = Storage(path, false, out fsd, out reason);
            if (client == null)
                return Fail<DirResult>(reason);
            // key-marker (URL-decoded) and max-keys page the listing. A missing or unparsable
            // max-keys stays 0, and an empty marker is sent as null, which asks for the first
            // page.
            string marker = HttpUtility.UrlDecode(Header("key-marker"));
            int max = 0;
            int.TryParse(Header("max-keys"), out max);
            DirResult dr = client.Storage_Dir(fsd.ResolvedPath, string.IsNullOrEmpty(marker) ? null : marker, max, folderonly);
            if (dr.Success)
            {
                // Path is overwritten with the user-facing path, so clients never see the
                // storage's resolved path here.
                dr.Path = path;
                // The home root also lists the team folders and shares the user reaches.
                if (fsd.ResolvedFSOTType == FileSysObjectType.FSOT_HOME_ROOT && string.IsNullOrEmpty(marker))
                {
                    // Root items and received items are added only on the first page (empty
                    // marker), so later pages do not repeat them. Each one is listed as a folder
                    // named by its descriptor's Name, with no size or date, after the storage's
                    // own entries.
                    FileSysUser u = FileSysUserCache.GetFileSysUserObject(fsd.UserId);
                    foreach (FileSysObjectDescriptor item in new List<FileSysObjectDescriptor>(u.RootItemList.Values).ToArray())
                        dr.Contents.Add(new FileNode { Key = item.Name, IsFolder = true });
                    foreach (FileSysObjectDescriptor item in new List<FileSysObjectDescriptor>(u.RecvItemList.Values).ToArray())
                        dr.Contents.Add(new FileNode { Key = item.Name, IsFolder = true });
                }
            }
            return dr;
        }

        /// <summary>
        /// The search folder's listing. Filter is "term^names^max" (the caller's files and folders
        /// whose name holds the term, walking the folders from the root) or "term^tag^max" (the
        /// files a tag of the caller holds the term on); the term is URL-encoded. Keys are full paths.
        /// </summary>
        static DirResult Search(string Filter)
        {
            // For example, "report%20q1^names^50" splits into the term "report q1", the mode
            // "names" and a maximum of 50 hits.
            string[] f = Filter.Split('^');
            Guid caller = Caller();
            if (caller == Guid.Empty)
                return Fail<DirResult>(FAILED_REASON.INVALID_TOKEN);
            int max = 0;
            // Anything other than exactly three fields, or a maximum that is not an integer, fails
            // with FAILED_INVALIDINPUT. A maximum of 0 or less gives an empty, successful listing.
            if (f.Length != 3 || !int.TryParse(f[2], out max))
                return Fail<DirResult>(FAILED_REASON.FAILED_INVALIDINPUT);
            string term = HttpUtility.UrlDecode(f[0]);
            DirResult found = new DirResult { Success = true, Path = SearchFolder, Contents = new List<FileNode>() };
            // Only the literal "tag" selects tag search. Any other second field takes the name
            // walk below.
            if (f[1] == "tag")
            {
                // Each named value of the caller's "file_tags" setting is one path (Name) with
                // newline-separated tags (Value). The path is a hit when any tag contains the
                // term, ignoring case, until max hits are reached.
                foreach (NamedValue nv in ClusterSettings.GetUserSettings(caller, "file_tags"))
                    if (found.Contents.Count < max && Array.Exists(nv.Value.Split('\n'), t => t.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        FileSysObjectDescriptor fsd;
                        FAILED_REASON reason;
                        // The tagged path is resolved for reading like a user call. The hit is
                        // listed even when resolution or the info call fails, and then it has no
                        // size or date.
                        WcfClientLibStorage client = Storage(nv.Name, false, out fsd, out reason);
                        BasicFileInfo bi = client == null ? null : client.Storage_GetBasicFileInfo(fsd.ResolvedPath);
                        FileNode hit = new FileNode { Key = nv.Name };
                        if (bi != null && bi.Success)
                        {
                            hit.Size = bi.Size;
                            hit.LastModified = bi.LastModified;
                        }
                        found.Contents.Add(hit);
                    }
                return found;
            }
            // The name walk is breadth-first from the root "". Each folder is resolved and listed
            // through Storage with the caller's rights, and folders that fail to resolve or list
            // are skipped without error.
            Queue<string> folders = new Queue<string>();
            folders.Enqueue("");
            // The walk stops when max hits are found or the queue empties. A folder already
            // dequeued is listed completely, and its subfolders are still queued.
            while (folders.Count > 0 && found.Contents.Count < max)
            {
                string folder = folders.Dequeue();
                FileSysObjectDescriptor fsd;
                FAILED_REASON reason;
                WcfClientLibStorage client = Storage(folder, false, out fsd, out reason);
                DirResult dr = client == null ? null : client.Storage_Dir(fsd.ResolvedPath, null, 0, false);
                if (dr == null || !dr.Success || dr.Contents == null)
                    continue;
                foreach (FileNode n in dr.Contents)
                {
                    // Keys become full user-facing paths: folder "a/b" and entry "c.txt" give
                    // "a/b/c.txt", while at the root the key is the bare name.
                    string key = folder.Length == 0 ? n.Key : folder + "/" + n.Key;
                    if (n.IsFolder)
                        folders.Enqueue(key);
                    // The term is matched against the entry's own name only, before its Key is
                    // rewritten, so a match in a parent folder's name does not count.
                    if (found.Contents.Count < max && n.Key.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        // The FileNode from the listing is reused with its Key replaced, so size,
                        // date and folder flag come straight from the storage.
                        n.Key = key;
                        found.Contents.Add(n);
                    }
                }
            }
            return found;
        }

        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(string path, bool folderonly)
        {
            // Same operation as Dir; only the response format differs.
            return Dir(path, folderonly);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MkDir(string path)
        {
            // A successful MkDir raises a MkDir notification with no description.
            return Change(path, FileSysOperationType.MkDir, null, (client, resolved) => client.Storage_MkDir(resolved));
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(string path)
        {
            return MkDir(path);
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result RmDir(string path)
        {
            // Goes through Change like MkDir, so write access is needed and the notification is
            // DeleteDirectory.
            return Change(path, FileSysOperationType.DeleteDirectory, null, (client, resolved) => client.Storage_RmDir(resolved));
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRmDir(string path)
        {
            return RmDir(path);
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(string path)
        {
            // A resolved path ending in a version suffix deletes the stored copy instead of the
            // file. For example, "x.txt@m#2^U" deletes VersionFolder + "x.txt~2~U". Any other path
            // deletes the file, and both raise a DeleteFile notification.
            return Change(path, FileSysOperationType.DeleteFile, null,
                (client, resolved) => client.Storage_DeleteFile(IsVersionKey(resolved) ? StoredVersion(resolved) : resolved));
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonDeleteFile(string path)
        {
            return DeleteFile(path);
        }

        /// <summary>
        /// The file's bytes, read through a download session of its storage.
        /// </summary>
        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare)]
        public Stream DownloadFile(string path)
        {
            // The bytes pass through this service: the storage's download session supplies a URL
            // and header values, and this request fetches that URL. Any session failure, or a
            // success with no URL, answers 404 with an empty body.
            DownloadResult dr = CreateDownloadSession(path);
            if (!dr.Success || string.IsNullOrEmpty(dr.Url))
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.NotFound;
                return new MemoryStream();
            }
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(dr.Url);
            // Meta may be null. Entries with empty values are skipped, and the rest become headers
            // of the outgoing request.
            foreach (NamedValue nv in dr.Meta ?? new List<NamedValue>())
                if (!string.IsNullOrEmpty(nv.Value))
                    req.Headers.Add(nv.Name, nv.Value);
            // HttpWebRequest.GetResponse throws WebException on an error status, and that
            // exception leaves the operation uncaught.
            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            // The content type comes from the request path's file name through DownloadHandler,
            // not from the remote response's headers.
            WebOperationContext.Current.OutgoingResponse.ContentType = DownloadHandler.GetMimeType(RequestPath(path));
            // WCF reads the returned stream out to the client after the method returns.
            return resp.GetResponseStream();
        }

        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult CreateDownloadSession(string path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // Needs read access only. The storage's DownloadResult is returned unchanged.
            WcfClientLibStorage client = Storage(RequestPath(path), false, out fsd, out reason);
            if (client == null)
                return Fail<DownloadResult>(reason);
            return client.Storage_CreateDownloadSession(fsd.ResolvedPath);
        }

        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSession(path);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult UploadFile(string path, string useragent)
        {
            // The PUT body is not read here. The caller gets the same upload session as
            // CreateUploadSession.
            return CreateUploadSession(path, useragent);
        }

        /// <summary>
        /// The upload session of the resolved storage. A new file of 1 MB or more (x-glad-size, no
        /// x-glad-original-size) already pending for the user is refused. The session's target
        /// also stands in Url (and PUT in Method) when the storage gives it only in Para.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(string path, string useragent)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // The path is resolved once and used both to find the storage and for the duplicate
            // check, which works on the user-facing path.
            path = RequestPath(path);
            WcfClientLibStorage client = Storage(path, true, out fsd, out reason);
            if (client == null)
                return Fail<UploadResult>(reason);
            long newSize = 0, oldSize = 0;
            // Missing or unparsable sizes stay 0.
            long.TryParse(Header("x-glad-size"), out newSize);
            long.TryParse(Header("x-glad-original-size"), out oldSize);
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(fsd.UserId);
            // The refusal happens before KeepVersion, so a refused upload leaves both the file and
            // its versions untouched.
            if (u.isDupUploadFile(path, newSize, oldSize, false))
                return Fail<UploadResult>(FAILED_REASON.OPERATION_NOT_ALLOWED);
            // The existing file is copied to its next version before the session is created. That
            // copy remains even if creating the session then fails.
            KeepVersion(client, fsd);
            UploadResult ur = client.Storage_CreateUploadSession(fsd.ResolvedPath, useragent);
            // When the storage leaves Url empty, a Para entry named "url" (any case) fills it. If
            // several entries match, the last one wins.
            if (ur.Success && string.IsNullOrEmpty(ur.Url))
                foreach (NamedValue nv in ur.Para ?? new List<NamedValue>())
                    if (string.Compare(nv.Name, "url", true) == 0)
                        ur.Url = nv.Value;
            // Method defaults to PUT only for successful sessions.
            if (ur.Success && string.IsNullOrEmpty(ur.Method))
                ur.Method = "PUT";
            // The storage does not account the upload: its uploader (the /storage proxy) reports
            // the size and the change here when it is done.
            ur.NeedsReport = ur.ReportSizeChange = ur.Success;
            return ur;
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            return CreateUploadSession(path, useragent);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(string path, string name)
        {
            // The query value wins. The x-glad-newname header is used as is, without URL-decoding.
            if (string.IsNullOrEmpty(name))
                name = Header("x-glad-newname");
            // The new name is also the notification's description.
            return Change(path, FileSysOperationType.RenameFile, name, (client, resolved) => client.Storage_Rename(resolved, name));
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRename(string path, string name)
        {
            return Rename(path, name);
        }

        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public BasicFileInfo GetBasicFileInfo(string path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // Needs read access. The storage's answer is returned unchanged.
            WcfClientLibStorage client = Storage(RequestPath(path), false, out fsd, out reason);
            if (client == null)
                return Fail<BasicFileInfo>(reason);
            return client.Storage_GetBasicFileInfo(fsd.ResolvedPath);
        }
        #endregion

        #region Files: move, plugin info, echo, redirect
        /// <summary>
        /// Moves (x-glad-copyonly: copies) File to the path in x-glad-newname; both must resolve to
        /// the same storage.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonmovefile/{*File}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMoveFile(string File)
        {
            // Moves or copies a single file, and JsonMoveFolderFiles moves or copies a folder's
            // files.
            return Move(File, false);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonmovefolderfiles/{*Folder}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMoveFolderFiles(string Folder)
        {
            return Move(Folder, true);
        }

        static Result Move(string Path, bool Folder)
        {
            FileSysObjectDescriptor fsd, target;
            FAILED_REASON reason;
            // The source goes through RequestPath and needs write access.
            WcfClientLibStorage client = Storage(RequestPath(Path), true, out fsd, out reason);
            if (client == null)
                return Fail<Result>(reason);
            // The target comes from x-glad-newname, URL-decoded, and is resolved for writing too,
            // but it does not pass through RequestPath.
            if (Storage(HttpUtility.UrlDecode(Header("x-glad-newname") ?? ""), true, out target, out reason) == null)
                return Fail<Result>(reason);
            // "Same storage" means the two resolved config XML strings are equal. Any textual
            // difference fails with OPERATION_NOT_ALLOWED before the storage is called.
            if (target.ResolvedGsd.RawXml != fsd.ResolvedGsd.RawXml)
                return Fail<Result>(FAILED_REASON.OPERATION_NOT_ALLOWED);
            // A value of "true" in any letter case copies. An absent header or any other value
            // moves.
            bool copy = string.Compare(Header("x-glad-copyonly"), "true", true) == 0;
            Result r = Folder ? client.Storage_MoveFolderFiles(fsd.ResolvedPath, target.ResolvedPath, copy)
                : client.Storage_MoveFile(fsd.ResolvedPath, target.ResolvedPath, copy);
            if (r.Success)
                Changed(target, FileSysOperationType.MOVE_FILE_FOLDER, fsd.Name);
            return r;
        }

        [WebGet(UriTemplate = "storageplugininfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public StoragePluginInfo GetStoragePluginInfo(string path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // The path only selects the storage and checks read access. The plugin-info call
            // itself takes no path.
            WcfClientLibStorage client = Storage(RequestPath(path), false, out fsd, out reason);
            if (client == null)
                return Fail<StoragePluginInfo>(reason);
            return client.Storage_GetStoragePluginInfo();
        }

        [WebGet(UriTemplate = "echopath/{*path}?folder={folder}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public EchoResult EchoPath(string path, string folder)
        {
            EchoResult er = new EchoResult();
            Uri uri = HttpContext.Current.Request.Url;
            // Echoes how WCF bound the wildcard path next to the raw URL, decoded and not, and its
            // query string.
            er.WcfPath = path;
            er.AbsoluteUri = uri.AbsoluteUri;
            er.AbsoluteUriDecode = HttpUtility.UrlDecode(uri.AbsoluteUri);
            er.QueryString = uri.Query;
            return er;
        }

        /// <summary>
        /// A download session for the token given in the address, answered with a redirect to
        /// the file's URL.
        /// </summary>
        [WebGet(UriTemplate = "redirectdownload/{*path}?t={token}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult RedirectDownload(string path, string token)
        {
            // The token comes from the t query parameter instead of x-glad-token, and path is used
            // as given, without RequestPath.
            if (string.IsNullOrEmpty(token))
                return Fail<DownloadResult>(FAILED_REASON.TOKEN_NULL);
            FileSysObjectDescriptor fsd = FileSysUserCache.GetStorageDescriptor(path, token, false);
            // A path that does not resolve and a token with no user both answer INVALID_TOKEN.
            if (fsd == null || WebServiceLib.GetUserIdByIdentityToken(token).Guid == Guid.Empty)
                return Fail<DownloadResult>(FAILED_REASON.INVALID_TOKEN);
            WcfClientLibStorage client = new WcfClientLibStorage(token, fsd.ResolvedGsd.RawXml, fsd.ResolvedDomainId);
            client.x_glad_homeconfig = fsd.ResolvedGsdHome.RawXml;
            DownloadResult dr = client.Storage_CreateDownloadSession(fsd.ResolvedPath);
            // The 302 and its Location are set only for a successful session with a URL. The
            // DownloadResult is still written as the body in every case.
            if (dr.Success && !string.IsNullOrEmpty(dr.Url))
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Redirect;
                WebOperationContext.Current.OutgoingResponse.Location = dr.Url;
            }
            return dr;
        }

        [WebGet(UriTemplate = "echoerror/{*value}")]
        public Stream EchoError(string value)
        {
            // Answers 400 with the value as UTF-8 text. A null value gives an empty body.
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
            WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";
            return new MemoryStream(System.Text.Encoding.UTF8.GetBytes(value ?? ""));
        }
        #endregion

        #region Quota
        /// <summary>
        /// Reported to user management; the cached usage follows its answer.
        /// </summary>
        [WebInvoke(UriTemplate = "reportchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public QuotaResult ReportChange(bool AddOrDelete, string path, long OldSize, long NewSize)
        {
            Guid uid = Caller();
            if (uid == Guid.Empty)
                return Fail<QuotaResult>(FAILED_REASON.INVALID_TOKEN);
            // The change goes to user management with this request's token and size headers, and
            // its answer carries the new usage and quota.
            QuotaResult qr = UserMgmt().User_ReportChange(AddOrDelete, path, OldSize, NewSize);
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(uid);
            if (qr.Success && u != null)
            {
                // Used updates both cached usage fields. Quota replaces the cached one only when
                // positive: with a cached quota of 10 GB and an answer of Used 3 GB and Quota 0,
                // usage becomes 3 GB and the quota stays 10 GB.
                u.StorageUsed = u.StorageUsedDB = qr.Used;
                if (qr.Quota > 0)
                    u.StorageQuota = qr.Quota;
            }
            return qr;
        }

        [WebInvoke(UriTemplate = "jsonreportchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public QuotaResult JsonReportChange(bool AddOrDelete, string path, long OldSize, long NewSize)
        {
            return ReportChange(AddOrDelete, path, OldSize, NewSize);
        }

        /// <summary>
        /// User management answers nothing for this; the call is confirmed once it is passed on.
        /// </summary>
        [WebInvoke(UriTemplate = "reportdirchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result ReportDirChange(string path)
        {
            if (Caller() == Guid.Empty)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            UserMgmt().User_ReportDirChange(path);
            return new Result { Success = true };
        }

        [WebInvoke(UriTemplate = "getstoragequota", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public QuotaResult GetStorageQuota(string DomainUser)
        {
            // No caller check is made here. The token travels in the UserMgmtLib and user
            // management decides.
            return UserMgmt().User_GetStorageQuota(DomainUser);
        }

        /// <summary>
        /// Sets the quota and usage the namespace holds for the caller (until the next refresh).
        /// </summary>
        [WebInvoke(UriTemplate = "updatequotaused", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UpdateQuotaUsed(long Quota, long Used)
        {
            // A caller with no user object fails as INVALID_TOKEN. Unlike ReportChange,
            // StorageUsedDB is left unchanged.
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(Caller());
            if (u == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            u.StorageQuota = Quota;
            u.StorageUsed = Used;
            return new Result { Success = true };
        }
        #endregion

        #region Login, tokens and tickets
        [WebInvoke(UriTemplate = "jsonlogin", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public LoginResult JsonLogin(string username, string password)
        {
            return XMLLogin(username, password);
        }

        [WebInvoke(UriTemplate = "xmllogin", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public LoginResult XMLLogin(string username, string password)
        {
            // The UserMgmtLib is built without the request headers. After a successful login, the
            // user's cached object is invalidated so the next resolve reloads it.
            LoginResult lr = new UserMgmtLib().User_UserLogin(username, password);
            if (lr.Success && lr.User != null)
                FileSysUserCache.Invalidate(lr.User.UserGuid);
            return lr;
        }

        [WebInvoke(UriTemplate = "jsonlogout", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonLogout()
        {
            Result r = UserMgmt().User_UserLogout();
            // Only Success, Reason and Context are copied into a plain Result.
            return new Result { Success = r.Success, Reason = r.Reason, Context = r.Context };
        }

        /// <summary>
        /// A ticket for the caller and Uri, sealed with the install's key; GetLoginTokenFromTicket
        /// turns it back into a login token.
        /// </summary>
        static Result RawTicket(string Kind, string Uri)
        {
            // Tickets are issued only to a caller with a valid token.
            Guid uid = Caller();
            if (uid == Guid.Empty)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            Result r = new Result { Success = true };
            // The plain text has five newline-separated fields: prefix, kind, user id, Uri and
            // creation time in UTC ticks. A Uri that contains a newline adds fields, and
            // ReadTicket then rejects the ticket. The argument 1 must match the one Decrypt is
            // given.
            r.Context = AccessTicket.Encrypt(RawTicketPrefix + "\n" + Kind + "\n" + uid + "\n" + Uri + "\n" + DateTime.UtcNow.Ticks, 1);
            return r;
        }

        static string[] ReadTicket(string Ticket)
        {
            // An empty ticket, a Decrypt that returns null, a field count other than five and a
            // wrong prefix all give null, and callers report every one of these as INVALID_TOKEN.
            string plain = string.IsNullOrEmpty(Ticket) ? null : AccessTicket.Decrypt(Ticket, 1);
            string[] parts = plain == null ? null : plain.Split('\n');
            return parts != null && parts.Length == 5 && parts[0] == RawTicketPrefix ? parts : null;
        }

        [WebInvoke(UriTemplate = "getrawwebappticket", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result GetRawWebAppTicket(string Uri)
        {
            return RawTicket("webapp", Uri);
        }

        [WebInvoke(UriTemplate = "getrawticket", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result GetRawTicket(string Uri)
        {
            return RawTicket("raw", Uri);
        }

        /// <summary>
        /// Context is the ticket's address, Reason its kind (raw or webapp).
        /// </summary>
        [WebInvoke(UriTemplate = "getticketinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result GetTicketInfo(string Ticket)
        {
            string[] t = ReadTicket(Ticket);
            if (t == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            // Only the kind and the Uri are exposed. The user id and the time stay inside.
            return new Result { Success = true, Reason = t[1], Context = t[3] };
        }

        [WebInvoke(UriTemplate = "getlogintokenfromticket", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public LoginResult GetLoginTokenFromTicket(string Ticket)
        {
            string[] t = ReadTicket(Ticket);
            // The user is read from the third field. An unknown or deleted user fails the same way
            // as an unreadable ticket.
            SingleUser su = t == null ? null : GladUserMgr.GetUserObject(new Guid(t[2]));
            if (su == null || su.IsDeleted)
                return Fail<LoginResult>(FAILED_REASON.INVALID_TOKEN);
            // The cookie is a fresh identity ticket for that user, and the endpoints are those of
            // the load balancer's current node.
            LoadbalanceInfo node = LoadBalancer.GetCurrentNode();
            LoginResult lr = new LoginResult { Success = true, User = su };
            lr.Cookie = AccessTicket.GetIdentityTicket(0, su.UserGuid);
            lr.NSEndPoint = node.m_NameSpaceServer;
            lr.LSEndPoint = node.m_LocalStorageEndPoint;
            lr.PortalServer = node.m_PortalServerRootUri;
            return lr;
        }
        #endregion

        #region Storage-account config
        [WebInvoke(UriTemplate = "addstorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result AddStorage(string Name, string Value)
        {
            // Cached user objects are invalidated with Guid.Empty, the same call
            // InvalidateUserObjectCache makes, even when user management reports failure.
            Result r = UserMgmt().User_AddStorage(Name, Value);
            FileSysUserCache.Invalidate(Guid.Empty);
            return r;
        }

        [WebInvoke(UriTemplate = "xmladdstorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result XMLAddStorage(string Name, string Value)
        {
            return AddStorage(Name, Value);
        }

        [WebInvoke(UriTemplate = "removestorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result RemoveStorage(string Name)
        {
            // Like AddStorage, the cache is invalidated whatever the result.
            Result r = UserMgmt().User_RemoveStorage(Name);
            FileSysUserCache.Invalidate(Guid.Empty);
            return r;
        }
        #endregion

        #region Users, groups and caches
        [WebInvoke(UriTemplate = "jsonqueryuserinformation", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public QueryUserResult JsonQueryUserInformation(Guid UserGuid)
        {
            return UserMgmt().User_QueryUserInformation(UserGuid);
        }

        [WebGet(UriTemplate = "enumerateusers", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public EnumUserResult EnumerateUsers()
        {
            // Asks user management to enumerate users, with false and null as its two arguments.
            return UserMgmt().User_EnumUser(false, null);
        }

        /// <summary>
        /// Context is the user's name and e-mail.
        /// </summary>
        [WebInvoke(UriTemplate = "getdisplayname", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public Result GetDisplayName(Guid UserId)
        {
            // The lookup goes through the caller's domain object. A missing domain and a null name
            // both answer USER_NOT_FOUND, while a missing caller answers INVALID_TOKEN.
            FileSysUser caller = FileSysUserCache.GetFileSysUserObject(Caller());
            if (caller == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            FileSysUser domain = FileSysUserCache.GetFileSysUserObject(caller.DomainId);
            string name = domain == null ? null : domain.GetUserName(UserId);
            if (name == null)
                return Fail<Result>(FAILED_REASON.USER_NOT_FOUND);
            return new Result { Success = true, Context = name };
        }

        [WebInvoke(UriTemplate = "getdisplaynamexml", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result GetDisplayNameXML(Guid UserId)
        {
            return GetDisplayName(UserId);
        }

        [WebInvoke(UriTemplate = "useremailchanged", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UserEmailChanged(Guid UserId, string NewEmail)
        {
            // Only the user's cached object is invalidated, so the next read reloads it.
            return InvalidateUserObjectCachebyUserId(UserId);
        }

        [WebInvoke(UriTemplate = "invalidateuserobjectcache", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public void InvalidateUserObjectCache()
        {
            FileSysUserCache.Invalidate(Guid.Empty);
        }

        [WebInvoke(UriTemplate = "invalidateuserobjectcachebyuserid", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result InvalidateUserObjectCachebyUserId(Guid UserId)
        {
            // Always reports success. The named user's cached object is dropped.
            FileSysUserCache.Invalidate(UserId);
            return new Result { Success = true };
        }

        [WebGet(UriTemplate = "getgrouppolicy", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public MetaResult GetGroupPolicy()
        {
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(Caller());
            if (u == null)
                return Fail<MetaResult>(FAILED_REASON.INVALID_TOKEN);
            // The policy is the "group_policy" setting of the caller's domain, returned as a list
            // of named values.
            return new MetaResult { Success = true, MetaList = ClusterSettings.GetUserSettings(u.DomainId, "group_policy") };
        }

        /// <summary>
        /// One entry per group of the user's domain the user is in: the group's name and id.
        /// </summary>
        [WebInvoke(UriTemplate = "getgroupsforuser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public MetaResult GetGroupsForUser(Guid UserId)
        {
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(Caller());
            FileSysUser domain = u == null ? null : FileSysUserCache.GetFileSysUserObject(u.DomainId);
            if (domain == null)
                return Fail<MetaResult>(FAILED_REASON.INVALID_TOKEN);
            MetaResult mr = new MetaResult { Success = true, MetaList = new List<NamedValue>() };
            // A null group list gives an empty, successful answer. Each entry's Value is the group
            // id.
            foreach (FileSysGroup g in domain.GetRawGroupsUserBelongsTo(UserId) ?? new List<FileSysGroup>())
                mr.MetaList.Add(new NamedValue { Name = g.GroupName, Value = g.GroupId });
            return mr;
        }

        [WebInvoke(UriTemplate = "gettallanorgroupbyid", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public TallanorGroupResult GetTallanorGroupById(string GroupId)
        {
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(Caller());
            FileSysUser domain = u == null ? null : FileSysUserCache.GetFileSysUserObject(u.DomainId);
            // A missing caller, domain, group manager or group all answer NOT_FOUND.
            FileSysGroup g = domain == null || domain.m_GroupMgr == null ? null : domain.m_GroupMgr.GetGroupById(GroupId);
            if (g == null)
                return Fail<TallanorGroupResult>(FAILED_REASON.NOT_FOUND);
            return new TallanorGroupResult { Success = true, Group = new TallanorGroup { GroupName = g.GroupName, GroupId = g.GroupId, Users = g.Users, Sid = g.Sid } };
        }

        /// <summary>
        /// DomainIds: one or more domain ids, separated by commas, semicolons or new lines.
        /// </summary>
        [WebInvoke(UriTemplate = "onreceivedomainchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result OnReceiveDomainChange(string DomainIds)
        {
            // For example, "id1, id2;id3" yields three pieces, each trimmed. Pieces that are not
            // GUIDs are skipped, so the call always reports success.
            foreach (string id in (DomainIds ?? "").Split(new[] { ',', ';', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Guid g = WebServiceLib.IsGuid(id.Trim());
                if (g != Guid.Empty)
                    FileSysUserCache.Invalidate(g);
            }
            return new Result { Success = true };
        }
        #endregion

        #region Peer shares (user management)
        [WebGet(UriTemplate = "helloworldpeer")]
        public string HelloWorldPeer()
        {
            return "Hello World Peer @" + HttpContext.Current.Request.Url + " @ INameSpace";
        }

        [WebInvoke(UriTemplate = "peeraddshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public GuidResult PeerAddShare(string Name, string PathLocation, bool IsDir, string Memo, string Password, bool WillExpire, long Minutes, long FileSize)
        {
            // Share calls pass straight through to user management with the caller's headers, and
            // their answers come back unchanged.
            return UserMgmt().User_PeerAddShare(Name, PathLocation, IsDir, Memo, Password, WillExpire, Minutes, FileSize);
        }

        [WebGet(UriTemplate = "peerenumpublishedshare", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public PeerShareResult PeerEnumPublishedShare()
        {
            return UserMgmt().User_PeerEnumPublishedShare();
        }

        [WebInvoke(UriTemplate = "peerremoveshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result PeerRemoveShare(string PathLocation)
        {
            return UserMgmt().User_PeerRemoveShare(PathLocation);
        }

        [WebInvoke(UriTemplate = "peeraddshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result PeerAddShareACL(string UserEmail, Guid ShareGuid, bool CanRead, bool CanWrite, bool CanDelete, string Password, long ExpireMinutes)
        {
            return UserMgmt().User_PeerAddShareACL(UserEmail, ShareGuid, CanRead, CanWrite, CanDelete, Password, ExpireMinutes);
        }

        [WebInvoke(UriTemplate = "peerremoveshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result PeerRemoveShareACL(Guid ShareUid, string UserEmail)
        {
            return UserMgmt().User_PeerRemoveShareACL(ShareUid, UserEmail);
        }

        [WebInvoke(UriTemplate = "peerenumshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public PeerACLResult PeerEnumShareACL(string PathLocation)
        {
            return UserMgmt().User_PeerEnumShareACL(PathLocation);
        }

        [WebInvoke(UriTemplate = "peerenumsharereceived", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public PeerReceivedResult PeerEnumShareReceived(string UserEmail)
        {
            return UserMgmt().User_PeerEnumShareReceived(UserEmail);
        }
        #endregion

        #region Team folders and shares
        [WebInvoke(UriTemplate = "canshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CanShare(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // Read access is enough to get an answer. Success then carries the descriptor's
            // CanShare flag.
            if (Storage(Path, false, out fsd, out reason) == null)
                return Fail<Result>(reason);
            return new Result { Success = fsd.CanShare };
        }

        [WebGet(UriTemplate = "enumpublishedshare", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public ShareResult EnumPublishedShare()
        {
            return UserMgmt().User_EnumPublishedShare();
        }

        [WebInvoke(UriTemplate = "enumshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public ACLResult EnumShareACL(string ShareUid)
        {
            // A ShareUid that is not a GUID fails before user management is called.
            Guid g = WebServiceLib.IsGuid(ShareUid);
            if (g == Guid.Empty)
                return Fail<ACLResult>(FAILED_REASON.FAILED_INVALIDINPUT);
            return UserMgmt().User_EnumShareACL(g, true, false);
        }

        /// <summary>
        /// A share that does not expire; Guid is the new share's id.
        /// </summary>
        [WebInvoke(UriTemplate = "addshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public GuidResult AddShare(string Name, string PathLocation)
        {
            // The new share's id comes back in r.Context. IsGuid yields Guid.Empty when Context is
            // not a GUID, as on a failure. The cache is invalidated whatever the result.
            Result r = UserMgmt().User_AddShare(Name, PathLocation, false);
            GuidResult gr = new GuidResult { Success = r.Success, Reason = r.Reason, Context = r.Context };
            gr.Guid = WebServiceLib.IsGuid(r.Context);
            FileSysUserCache.Invalidate(Guid.Empty);
            return gr;
        }

        [WebInvoke(UriTemplate = "addshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result AddShareACL(Guid UserGuid, Guid ShareGuid, bool CanRead, bool CanWrite)
        {
            // The true passed before the rights is the same value UpdateShareACLs passes.
            Result r = UserMgmt().User_AddShareACL(UserGuid, ShareGuid, true, CanRead, CanWrite);
            FileSysUserCache.Invalidate(Guid.Empty);
            return r;
        }

        [WebInvoke(UriTemplate = "removeshareacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result RemoveShareACL(Guid UserGuid, Guid ShareGuid)
        {
            Result r = UserMgmt().User_RemoveShareACL(UserGuid, ShareGuid);
            FileSysUserCache.Invalidate(Guid.Empty);
            return r;
        }

        [WebInvoke(UriTemplate = "removeshare", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result RemoveShare(Guid ShareGuid)
        {
            Result r = UserMgmt().User_RemoveShare(ShareGuid);
            FileSysUserCache.Invalidate(Guid.Empty);
            return r;
        }

        /// <summary>
        /// ACLs: entries "userGuid,read,write" separated by ';' (read and write as true/false),
        /// each set on the share.
        /// </summary>
        [WebInvoke(UriTemplate = "updateshareacls", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UpdateShareACLs(Guid ShareGuid, string ACLs, string InstanceId)
        {
            UserMgmtLib lib = UserMgmt();
            Result r = new Result { Success = true };
            // For example, "G1,true,false;G2,false,true" gives G1 read only and G2 write only. Any
            // value other than lowercase "true" counts as false.
            foreach (string entry in (ACLs ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Split(',');
                Guid uid = WebServiceLib.IsGuid(f[0].Trim());
                // A malformed entry returns at once, with no cache invalidation. Entries before it
                // have already been applied.
                if (uid == Guid.Empty || f.Length < 3)
                    return Fail<Result>(FAILED_REASON.FAILED_INVALIDINPUT);
                r = lib.User_AddShareACL(uid, ShareGuid, true, f[1].Trim() == "true", f[2].Trim() == "true");
                // The first failing entry stops the loop and its result is returned. Entries
                // before it stay applied, and the cache is still invalidated.
                if (!r.Success)
                    break;
            }
            FileSysUserCache.Invalidate(Guid.Empty);
            return r;
        }

        [WebInvoke(UriTemplate = "getpublishedfolders", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public ShareForSysResult GetPublishedFolders(Guid UserId)
        {
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(UserId);
            // The requested user's domain is searched, not the caller's. The caller only needs a
            // valid token.
            FileSysUser domain = u == null || Caller() == Guid.Empty ? null : FileSysUserCache.GetFileSysUserObject(u.DomainId);
            List<ShareForSys> list = domain == null || domain.m_TeamManager == null ? null : domain.m_TeamManager.GetPublishedFolderForUser(UserId);
            if (list == null)
                return Fail<ShareForSysResult>(FAILED_REASON.NOT_FOUND);
            return new ShareForSysResult { Success = true, ShareList = list };
        }
        #endregion

        #region Folder permissions, subscriptions, change notification
        static FileSysUser CallerDomain(out Guid UserId)
        {
            // UserId is set even when null is returned. It is Guid.Empty for an invalid token.
            UserId = Caller();
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(UserId);
            return u == null ? null : FileSysUserCache.GetFileSysUserObject(u.DomainId);
        }

        [WebInvoke(UriTemplate = "setfolderpermission", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SetFolderPermission(string Path, string Permission)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_PermissionMgr == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            // The permission string goes to the domain's permission manager as is, and Success is
            // that manager's answer.
            return new Result { Success = domain.m_PermissionMgr.SetFolderPermission(Path, Permission) };
        }

        [WebInvoke(UriTemplate = "getfolderpermission", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result GetFolderPermission(string Path)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_PermissionMgr == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            FolderAcls acls = domain.m_PermissionMgr.GetFolderPermission(Path);
            // Success is false when no permissions are stored for the path, and Context then is
            // null.
            return new Result { Success = acls != null, Context = acls == null ? null : acls.FolderPerms };
        }

        [WebInvoke(UriTemplate = "getfolderacl", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public FolderAclResult GetFolderAcl(string Path)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_PermissionMgr == null)
                return Fail<FolderAclResult>(FAILED_REASON.INVALID_TOKEN);
            FolderACL acl = FileSysUserCache.GetFolderRights(domain, uid, Path);
            // When GetFolderRights gives no ACL, the caller gets an ACL with list, read, write and
            // delete all true.
            return new FolderAclResult { Success = true, MetaList = acl ?? new FolderACL { UserId = uid.ToString(), CanList = true, CanRead = true, CanWrite = true, CanDelete = true } };
        }

        [WebInvoke(UriTemplate = "getfolderpermflag", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public PermResult GetFolderPermFlag(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // The early return happens only when fsd is also null. A path that resolves but fails
            // the read check is still answered, with flags built from the descriptor's rights.
            if (Storage(Path, false, out fsd, out reason) == null && fsd == null)
                return Fail<PermResult>(reason);
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(fsd.UserId);
            FileSysUser domain = FileSysUserCache.GetFileSysUserObject(u.DomainId);
            // For example, a readable, writable home root without share gives READ | LIST | WRITE
            // | DELETE | ROOT.
            uint perm = FileItemPermFlag.GLAD_PERM_NONE;
            if (fsd.CanRead) perm |= FileItemPermFlag.GLAD_PERM_READ | FileItemPermFlag.GLAD_PERM_LIST;
            if (fsd.CanWrite) perm |= FileItemPermFlag.GLAD_PERM_WRITE | FileItemPermFlag.GLAD_PERM_DELETE;
            if (fsd.CanShare) perm |= FileItemPermFlag.GLAD_PERM_SHARE;
            if (fsd.ResolvedFSOTType == FileSysObjectType.FSOT_HOME_ROOT) perm |= FileItemPermFlag.GLAD_PERM_ROOT;
            if (fsd.ResolvedFSOTType == FileSysObjectType.FSOT_TEAM_FOLDER) perm |= FileItemPermFlag.GLAD_PERM_TEAMFOLDER;
            // ChangeVer is the user's own version and DChangeVer the domain's, 0 when the domain
            // object is missing.
            return new PermResult { Success = true, Perm = perm, ChangeVer = u.OverallChangeVer, DChangeVer = domain == null ? 0 : domain.OverallChangeVer };
        }

        [WebInvoke(UriTemplate = "subscribetofolderchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SubscribeToFolderChange(string Path)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_SubscriptionMgr == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            // The subscription is stored with the domain's subscription manager under the caller's
            // id.
            return new Result { Success = domain.m_SubscriptionMgr.SetFolderSubscription(Path, uid) };
        }

        [WebInvoke(UriTemplate = "unsubscribetofolderchange", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UnSubscribeToFolderChange(string Path)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_SubscriptionMgr == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            return new Result { Success = domain.m_SubscriptionMgr.DelFolderSubscription(Path, uid) };
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonsubscribetofolderchange", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonSubscribeToFolderChange()
        {
            // The template carries no path, so the folder comes only from x-glad-altpath. An
            // absent header gives "", the root.
            return SubscribeToFolderChange(RequestPath(null));
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonunsubscribetofolderchange", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonUnSubscribeToFolderChange()
        {
            return UnSubscribeToFolderChange(RequestPath(null));
        }

        [WebInvoke(UriTemplate = "getfoldersubscribeinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result GetFolderSubscribeInfo(string Path)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_SubscriptionMgr == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            return new Result { Success = domain.m_SubscriptionMgr.IsUserSubscribedToFolder(Path, uid) };
        }

        /// <summary>
        /// OpType is a FileSysOperationType name (updatefile, createdir …).
        /// </summary>
        [WebInvoke(UriTemplate = "firechangenotification", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result FireChangeNotification(string OpType, string Target, string Desc)
        {
            Guid uid = Caller();
            FileSysOperationType op;
            if (uid == Guid.Empty)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            // The name is matched ignoring case, so "updatefile" works. Enum.TryParse also accepts
            // numeric strings.
            if (!Enum.TryParse(OpType, true, out op))
                return Fail<Result>(FAILED_REASON.FAILED_INVALIDINPUT);
            // The descriptor holds only the caller's id and Target as its Name. Nothing is
            // resolved against storage.
            FileSysUserCache.FireDomainNotification(uid, op, new FileSysObjectDescriptor { UserId = uid, Name = Target }, Desc);
            return new Result { Success = true };
        }

        [WebInvoke(UriTemplate = "loadchangelog", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result LoadChangeLog(string LogName)
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            if (domain == null || domain.m_ChangeManager == null)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            // The pending lines go to this hour's log first, so a log read now holds them.
            domain.m_ChangeManager.WriteChangeLog();
            // The log is read with an identity ticket of the domain's user, not the caller's
            // token. LogName is appended to the log folder and is an hourly name in the
            // yyyy_MM_dd_HH form.
            string ticket = AccessTicket.GetIdentityTicket(0, domain.UserId);
            FileSysObjectDescriptor fsd = FileSysUserCache.GetStorageDescriptor(ChangeLogFolder + LogName, ticket, false);
            if (fsd == null)
                return Fail<Result>(FAILED_REASON.STORAGE_CONFIG_NOT_COMPLETED);
            WcfClientLibStorage client = new WcfClientLibStorage(ticket, fsd.ResolvedGsd.RawXml, fsd.ResolvedDomainId);
            client.x_glad_homeconfig = fsd.ResolvedGsdHome.RawXml;
            // A null from LoadFile gives Success false with no reason.
            string log = domain.m_ChangeManager.LoadFile(fsd, client);
            return new Result { Success = log != null, Context = log };
        }

        /// <summary>
        /// The caller's quota, its own and its domain's change versions, and the domain's recent
        /// changes.
        /// </summary>
        [WebGet(UriTemplate = "pollsysstatus", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public SysPollResult PollSysStatus()
        {
            Guid uid;
            FileSysUser domain = CallerDomain(out uid);
            // The user object is looked up again from the id CallerDomain returned. A caller with
            // no domain still gets quota and its own change version.
            FileSysUser u = FileSysUserCache.GetFileSysUserObject(uid);
            if (u == null)
                return Fail<SysPollResult>(FAILED_REASON.INVALID_TOKEN);
            SysPollResult r = new SysPollResult { Success = true, Quota = u.StorageQuota, Used = u.StorageUsed, ChangeVer = u.OverallChangeVer };
            if (domain != null)
            {
                r.DChangeVer = domain.OverallChangeVer;
                if (domain.m_SubscriptionMgr != null)
                    r.Changes = domain.m_SubscriptionMgr.GetChanges(uid, 0);
                if (domain.m_PermissionMgr != null)
                    r.Permissions = domain.m_PermissionMgr.ExpandedFolderPermissions;
            }
            return r;
        }
        #endregion

        #region File metadata (not kept by the storage services here)
        /// <summary>
        /// A file's description, comments and lock are kept as settings of the storage's owner,
        /// named by the file's path in that storage.
        /// </summary>
        static WcfClientLibStorage MetaTarget(string Path, bool ForWrite, out FileSysObjectDescriptor fsd, out FAILED_REASON Reason)
        {
            // Leading slashes are trimmed, but x-glad-altpath is not applied, unlike RequestPath.
            return Storage((Path ?? "").TrimStart('/'), ForWrite, out fsd, out Reason);
        }

        [WebInvoke(UriTemplate = "updatedescription", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UpdateDescription(string Path, string Desc)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (MetaTarget(Path, true, out fsd, out reason) == null)
                return Fail<Result>(reason);
            // The description is stored under the storage owner's id (ResolvedUserId) and named by
            // the resolved path, so every user reaching the same file sees the same value. A null
            // description is stored as "".
            if (!ClusterSettings.AddOrUpdateUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, Desc ?? "", "file_description"))
                return Fail<Result>(FAILED_REASON.UNKNOWN_REASON);
            Changed(fsd, FileSysOperationType.ChangeDescription, Desc);
            return new Result { Success = true };
        }

        /// <summary>
        /// Each comment is a line "time\tuser\tcomment" appended to the file's comments.
        /// </summary>
        [WebInvoke(UriTemplate = "addcomment", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result AddComment(string Path, string User, string Comment)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // Read access is enough to comment.
            if (MetaTarget(Path, false, out fsd, out reason) == null)
                return Fail<Result>(reason);
            string comments = ClusterSettings.GetSingleUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_comment") ?? "";
            // The whole comment text is read, one line is appended and the text is written back.
            // The time is sortable local time (yyyy-MM-ddTHH:mm:ss). Newlines in the comment
            // become spaces so each comment stays one line, while tabs are kept.
            comments += DateTime.Now.ToString("s") + "\t" + User + "\t" + (Comment ?? "").Replace("\n", " ") + "\n";
            if (!ClusterSettings.AddOrUpdateUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, comments, "file_comment"))
                return Fail<Result>(FAILED_REASON.UNKNOWN_REASON);
            Changed(fsd, FileSysOperationType.Comment, Comment);
            return new Result { Success = true };
        }

        /// <summary>
        /// The lock is "FullName (Email)\tUserId"; a file locked by another user is refused.
        /// </summary>
        [WebInvoke(UriTemplate = "lockfile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result LockFile(string Path, string FullName, string Email, string UserId)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (MetaTarget(Path, true, out fsd, out reason) == null)
                return Fail<Result>(reason);
            string holder = ClusterSettings.GetSingleUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_lock");
            // The holder is matched by the suffix "\t" + UserId, ignoring case. The same user
            // locking again overwrites the entry with the new name and e-mail.
            if (holder != null && !holder.EndsWith("\t" + UserId, StringComparison.OrdinalIgnoreCase))
                return new Result { Success = false, Reason = FAILED_REASON.FILE_PERMISION_DENIED.ToString("f"), Context = holder };
            if (!ClusterSettings.AddOrUpdateUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, FullName + " (" + Email + ")\t" + UserId, "file_lock"))
                return Fail<Result>(FAILED_REASON.UNKNOWN_REASON);
            return new Result { Success = true };
        }

        /// <summary>
        /// Reason holds the lock ("FullName (Email)\tUserId"), null when the file is not locked.
        /// </summary>
        [WebInvoke(UriTemplate = "whohaslockfile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result WhoHasLockFile(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (MetaTarget(Path, false, out fsd, out reason) == null)
                return Fail<Result>(reason);
            // Read access is enough to see the lock.
            return new Result { Success = true, Reason = ClusterSettings.GetSingleUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_lock") };
        }

        /// <summary>
        /// The lock's holder, or an administrator, unlocks.
        /// </summary>
        [WebInvoke(UriTemplate = "unlockfile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UnLockFile(string Path, string UserId)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            // Read access is enough to try. Whether the unlock is allowed is decided from the
            // lock's holder below.
            if (MetaTarget(Path, false, out fsd, out reason) == null)
                return Fail<Result>(reason);
            string holder = ClusterSettings.GetSingleUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_lock");
            // A file that is not locked reports success without any change.
            if (holder == null)
                return new Result { Success = true };
            // The administrator test is made on the user object of the descriptor's UserId.
            if (!holder.EndsWith("\t" + UserId, StringComparison.OrdinalIgnoreCase) && !FileSysUserCache.GetFileSysUserObject(fsd.UserId).IsAdmin)
                return new Result { Success = false, Reason = FAILED_REASON.FILE_PERMISION_DENIED.ToString("f"), Context = holder };
            // Success is whatever DeleteUserSetting reports.
            return new Result { Success = ClusterSettings.DeleteUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_lock", null) };
        }

        /// <summary>
        /// The file's meta: Context holds the description, Reason the comments' lines.
        /// </summary>
        [WebInvoke(UriTemplate = "loadmetafile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result LoadMetaFile(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (MetaTarget(Path, false, out fsd, out reason) == null)
                return Fail<Result>(reason);
            return new Result
            {
                Success = true,
                Context = ClusterSettings.GetSingleUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_description"),
                Reason = ClusterSettings.GetSingleUserSetting(fsd.ResolvedUserId, fsd.ResolvedPath, "file_comment")
            };
        }

        /// <summary>
        /// Where Path's versions live: its resolved path and descriptors, and the caller's token.
        /// </summary>
        [WebInvoke(UriTemplate = "getversionlistconfig", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public GetVerListConfig GetVersionListConfig(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (Storage(Path, false, out fsd, out reason) == null)
                return Fail<GetVerListConfig>(reason);
            // Token is the caller's own x-glad-token header.
            return new GetVerListConfig { Success = true, Path = fsd.ResolvedPath, HomeConfig = fsd.ResolvedGsdHome.RawXml, StorConfig = fsd.ResolvedGsd.RawXml, Token = Token() };
        }

        /// <summary>
        /// Earlier versions of a file stand in its storage under VersionFolder, at the file's path
        /// plus "~N~UserId" (N counts from 1); callers name them by the path plus "@m#N^UserId",
        /// the suffix FileVersionNode reads ('@', '#' and '^' do not survive an S3 copy source).
        /// </summary>
        const string VersionFolder = "B1F5C8E2-3A47-4D96-8E0B-6C2D9F7A1E54/";

        static bool IsVersionKey(string Path)
        {
            string name = Path.Substring(Path.LastIndexOf('/') + 1);
            int at = name.LastIndexOf('@');
            return at > 0 && name.IndexOf('#', at) > 0 && name.IndexOf('^', at) > 0;
        }

        static string StoredVersion(string Path)
        {
            // For example, "docs/x.txt@m#3^U": ver is "@m#3^U", the text after '#' is "3^U", which
            // becomes "3~U", and the result is VersionFolder + "docs/x.txt~3~U". The letter
            // between '@' and '#' is dropped.
            int at = Path.LastIndexOf('@');
            string ver = Path.Substring(at);
            return VersionFolder + Path.Substring(0, at) + "~" + ver.Substring(ver.IndexOf('#') + 1).Replace('^', '~');
        }

        static List<FileNode> Versions(WcfClientLibStorage client, string ResolvedPath)
        {
            // A path without '/' gives slash -1, so the folder part is "" and the version folder's
            // root is listed.
            int slash = ResolvedPath.LastIndexOf('/');
            string name = ResolvedPath.Substring(slash + 1) + "~";
            List<FileNode> vers = new List<FileNode>();
            string marker = null;
            do
            {
                // Lists the version folder that mirrors the file's folder, page by page, and keeps
                // the entries named after this file.
                DirResult dr = client.Storage_Dir(VersionFolder + ResolvedPath.Substring(0, slash + 1), marker, 0, false);
                // A failed page ends the walk and keeps the versions gathered so far.
                if (dr == null || !dr.Success || dr.Contents == null)
                    break;
                foreach (FileNode fn in dr.Contents)
                {
                    // Only the last segment of each key counts, taken after any trailing slash is
                    // trimmed.
                    string key = fn.Key.Substring(fn.Key.TrimEnd('/').LastIndexOf('/') + 1);
                    // The substring starts at the '~' that ends name. For "x.txt~2~U" that is
                    // "~2~U", which splits into ["", "2", "U"]. Exactly three columns are
                    // required, so "x.txt~a~1~U" (four columns) is not a version of "x.txt".
                    string[] cols = key.StartsWith(name) ? key.Substring(name.Length - 1).Split('~') : null;
                    if (cols != null && cols.Length == 3)
                    {
                        // The key is rewritten to "x.txt@m#2^U", the form IsVersionKey and
                        // StoredVersion read.
                        fn.Key = name.TrimEnd('~') + "@m#" + cols[1] + "^" + cols[2];
                        vers.Add(fn);
                    }
                }
                marker = dr.Marker;
            } while (!string.IsNullOrEmpty(marker) && marker != "null");
            return vers;
        }

        /// <summary>Copies the file, when it exists, to its next version.</summary>
        static void KeepVersion(WcfClientLibStorage client, FileSysObjectDescriptor fsd)
        {
            // A missing file, or an info call that fails, keeps nothing.
            BasicFileInfo bi = client.Storage_GetBasicFileInfo(fsd.ResolvedPath);
            if (bi == null || !bi.Success || !bi.FileExist)
                return;
            // The next number is the count of stored versions plus one: with two stored, the copy
            // is named "~3~" followed by the descriptor's UserId.
            int n = Versions(client, fsd.ResolvedPath).Count + 1;
            // The copy flag is true, so the current file stays in place and its content also lands
            // in the version folder.
            client.Storage_MoveFile(fsd.ResolvedPath, VersionFolder + fsd.ResolvedPath + "~" + n + "~" + fsd.UserId, true);
        }

        /// <summary>
        /// The file and its earlier versions, newest first; each version's Key is its name with
        /// the version suffix, in Path's folder.
        /// </summary>
        [WebInvoke(UriTemplate = "getversionlist", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public EnumFileVersionResult GetVersionList(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            WcfClientLibStorage client = MetaTarget(Path, false, out fsd, out reason);
            if (client == null)
                return Fail<EnumFileVersionResult>(reason);
            BasicFileInfo bi = client.Storage_GetBasicFileInfo(fsd.ResolvedPath);
            List<FileNode> vers = Versions(client, fsd.ResolvedPath);
            List<FileVersionNode> list = new List<FileVersionNode>();
            // The current file comes first as version count+1 with LastOp 'm', keyed by its bare
            // name.
            if (bi != null && bi.Success && bi.FileExist)
            {
                string name = fsd.ResolvedPath.Substring(fsd.ResolvedPath.LastIndexOf('/') + 1);
                list.Add(new FileVersionNode { Key = name, OrigKey = name, LastModified = bi.LastModified, Size = bi.Size, ETag = bi.ETag, Version = vers.Count + 1, LastOp = 'm' });
            }
            List<FileVersionNode> old = vers.ConvertAll(fn => new FileVersionNode(fn));
            // The stored versions follow, sorted by Version from highest to lowest.
            old.Sort((a, b) => b.Version.CompareTo(a.Version));
            list.AddRange(old);
            // CanWrite tells the client whether a restore would be allowed.
            return new EnumFileVersionResult { Success = true, VersionList = list, CanWrite = fsd.CanWrite };
        }

        /// <summary>
        /// Makes the version Path names (the file's path plus its version suffix) the file's
        /// content; the content it replaces is kept as a version first.
        /// </summary>
        [WebInvoke(UriTemplate = "restorefile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result RestoreFile(string Path)
        {
            // Only a path whose last segment carries a version suffix is accepted.
            if (string.IsNullOrEmpty(Path) || !IsVersionKey(Path))
                return Fail<Result>(FAILED_REASON.INVALID_PATH);
            // For example, "docs/x.txt@m#2^U" gives the version "x.txt@m#2^U". The file
            // "docs/x.txt" is resolved for writing.
            string version = Path.Substring(Path.LastIndexOf('/') + 1);
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            WcfClientLibStorage client = MetaTarget(Path.Substring(0, Path.LastIndexOf('@')), true, out fsd, out reason);
            if (client == null)
                return Fail<Result>(reason);
            // The version's segment is joined to the resolved folder, then mapped to its stored
            // copy, for example VersionFolder + resolved folder + "x.txt~2~U".
            string from = StoredVersion(fsd.ResolvedPath.Substring(0, fsd.ResolvedPath.LastIndexOf('/') + 1) + version);
            BasicFileInfo source = client.Storage_GetBasicFileInfo(from);
            if (source == null || !source.Success || !source.FileExist)
                return Fail<Result>(FAILED_REASON.FILE_NOT_EXIST);
            // The current content is kept as a new version before it is overwritten, so a restore
            // can itself be restored.
            KeepVersion(client, fsd);
            // The copy flag is true, so the restored version also stays in the version folder.
            Result r = client.Storage_MoveFile(from, fsd.ResolvedPath, true);
            if (r.Success)
                Changed(fsd, FileSysOperationType.Update, null);
            return r;
        }

        /// <summary>
        /// Whose storage Path lives in (owner and domain) and its path there.
        /// </summary>
        [WebInvoke(UriTemplate = "resolvefile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public FileResolveResult ResolveFile(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (MetaTarget(Path, false, out fsd, out reason) == null)
                return Fail<FileResolveResult>(reason);
            // RelPath is the trimmed request path and ResolvedPath the path inside the owner's
            // storage. ObjetcType is always File.
            return new FileResolveResult { Success = true, ObjetcType = user.FileSysObjectType.File,
                UserId = fsd.ResolvedUserId, DomainId = fsd.ResolvedDomainId, RelPath = (Path ?? "").TrimStart('/'), ResolvedPath = fsd.ResolvedPath };
        }

        /// <summary>
        /// The caller's rights on Path: read, and share (which needs write).
        /// </summary>
        [WebInvoke(UriTemplate = "getfolderinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public TallanorFolderInfo GetFolderInfo(string Path)
        {
            FileSysObjectDescriptor fsd;
            FAILED_REASON reason;
            if (MetaTarget(Path, false, out fsd, out reason) == null)
                return Fail<TallanorFolderInfo>(reason);
            // CanShare is taken from the write right.
            return new TallanorFolderInfo { Success = true, CanRead = fsd.CanRead, CanShare = fsd.CanWrite };
        }
        #endregion

        #region E-mail and payment
        [WebInvoke(UriTemplate = "sendcloudemail", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SendCloudEMail(string To, string Subject, string Content, bool IsHTML)
        {
            if (Caller() == Guid.Empty)
                return Fail<Result>(FAILED_REASON.INVALID_TOKEN);
            // A non-zero code from the mailer becomes Reason as a decimal string.
            int code = EmailUtils.SendCustomerEmail(To, Subject, Content, IsHTML);
            return new Result { Success = code == 0, Reason = code == 0 ? null : code.ToString() };
        }

        [WebInvoke(UriTemplate = "sendcloudemailxml", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SendCloudEMailXML(string To, string Subject, string Content, string IsHTML)
        {
            // IsHTML arrives as text, and "true" in any letter case means HTML.
            return SendCloudEMail(To, Subject, Content, string.Compare(IsHTML, "true", true) == 0);
        }

        [WebInvoke(UriTemplate = "isprofileactive", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result IsProfileActive(string Profile)
        {
            bool active = GladPayProfileMgr.IsProfileActive(Profile);
            // An inactive profile answers with PAYMENT_PROFILE_NOT_ACTIVE.
            return new Result { Success = active, Reason = active ? null : FAILED_REASON.PAYMENT_PROFILE_NOT_ACTIVE.ToString("f") };
        }

        /// <summary>
        /// The Enterprise licence's recurring profile: billed yearly from the end of the trial at
        /// the price list's per-user and support price, with the portal's 0.01 card check now.
        /// </summary>
        [WebInvoke(UriTemplate = "createentrecurringprofile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CreateEntRecurringProfile(string NameOnCard, string Email, string Street, string State, string City, string Zip, string PhoneNo, string Country,
            string CardNo, string Cvv2, string ExpDate, int TryDays)
        {
            // A failed price lookup is returned with its own reason.
            GCEPlanResult price = GladEntProfile.GetGCEPrice();
            if (!price.Success)
                return new Result { Success = false, Reason = price.Reason };
            string profileId;
            // Billing starts TryDays from now in local time, formatted MMddyyyy, and recurs
            // yearly. With UserPrice 40 and SupportPrice 10, each year bills 50, with 0.01 charged
            // now.
            string msg = GladPayProfileMgr.CreateTallanorCloudProfile(NameOnCard, Email, Street, State, City, Zip, PhoneNo, Country, CardNo, Cvv2, ExpDate,
                DateTime.Now.AddDays(TryDays).ToString("MMddyyyy"), "YEAR", 0.01, price.UserPrice + price.SupportPrice, out profileId, null);
            // A null or empty message means success, and Context carries the new profile id.
            return new Result { Success = string.IsNullOrEmpty(msg), Reason = msg, Context = profileId };
        }

        [WebInvoke(UriTemplate = "creategcerecurringprofile", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CreateGCERecurringProfile(string NameOnCard, string Email, string Street, string State, string City, string Zip, string PhoneNo, string Country,
            string CardNo, string Cvv2, string ExpDate, double OptAmount, double RecurringAmount)
        {
            return GladEntProfile.CreateGCERecurringProfile(NameOnCard, Email, Street, State, City, Zip, PhoneNo, Country, CardNo, Cvv2, ExpDate, OptAmount, RecurringAmount);
        }

        [WebInvoke(UriTemplate = "increaserecurringamount", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result IncreaseRecurringAmount(string ProfileId, double RecurringAmountChange, double OptAmount)
        {
            // OptAmount is passed before RecurringAmountChange, the reverse of this method's
            // parameter order. A null or empty message means success.
            string msg = GladEntProfile.IncreaseRecurringAmount(ProfileId, OptAmount, RecurringAmountChange);
            return new Result { Success = string.IsNullOrEmpty(msg), Reason = msg };
        }

        [WebInvoke(UriTemplate = "getgceprice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public GCEPlanResult GetGCEPrice(string Ver)
        {
            // The price list comes from GladEntProfile as is, without Ver.
            return GladEntProfile.GetGCEPrice();
        }
        #endregion
    }
}
