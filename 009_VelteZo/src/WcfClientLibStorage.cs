/*
 * Calls a storage service or a namespace service over REST and turns each answer into a
 * Result-derived object. The constructor parses the descriptor XML to find the endpoint and
 * fetches a system token. Most operations go through Call<T>, which builds the request, adds
 * headers and sends an optional XML body made by Wrap. Send then deserializes the first element
 * whose local name matches the tag. Per-call options (_KeyMarker, _MaxKeys, _NewName, _CopyOnly)
 * are instance fields that a method sets before its request and clears after it. Two calls running
 * at once on one instance would therefore see each other's values.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Web;

using user;

namespace VelteZo
{
    /// <summary>
    /// Client of a storage service (IStorageService): the calls go to the descriptor's endpoint,
    /// with the descriptor itself in x-glad-storeconfig and a system token in x-glad-systok.
    /// </summary>
    public class WcfClientLibStorage : WcfClientLibBase
    {
        /// <summary>
        /// The descriptor XML exactly as the constructor received it; AddHeaders sends it unchanged
        /// on every request. It is null for a namespace client.
        /// </summary>
        string _StoreConfig = null;
        /// <summary>
        /// Paging options, set only for the duration of Storage_Dir; _MaxKeys 0 means no max-keys
        /// header is sent.
        /// </summary>
        string _KeyMarker = null;
        int _MaxKeys = 0;

        public WcfClientLibStorage(string Token, string StoreConfigXml)
        {
            x_glad_token = Token;
            _StoreConfig = StoreConfigXml;
            // With a null descriptor, WcfEndPoint and the system token stay unset, and the caller
            // must supply the endpoint.
            if (StoreConfigXml != null)
            {
                VelteZoDescriptor gsd = new VelteZoDescriptor();
                gsd.fromXml(StoreConfigXml);
                WcfEndPoint = gsd.Endpoint;
                // The system token is fetched once here and reused on every later request from
                // this instance.
                x_glad_sys_token = AccessTicket.GetSystemToken("WcfClientLibStorage");
            }
        }

        protected override void AddHeaders(WebRequest webRequest)
        {
            base.AddHeaders(webRequest);
            if (_StoreConfig != null) webRequest.Headers["x-glad-storeconfig"] = _StoreConfig;
            // The marker is URL-encoded, like x-glad-altpath in the base class.
            if (_KeyMarker != null) webRequest.Headers["key-marker"] = HttpUtility.UrlEncode(_KeyMarker);
            if (_MaxKeys > 0) webRequest.Headers["max-keys"] = _MaxKeys.ToString();
        }

        /// <summary>
        /// One page of a folder listing, from Marker on; MaxKeys 0 leaves the page size to the
        /// service.
        /// </summary>
        public DirResult Storage_Dir(string Path, string Marker, int MaxKeys, bool FolderOnly)
        {
            // These fields must be set before HttpGet, because HttpGet calls the virtual
            // AddHeaders, which reads them. They are cleared afterwards so that later calls send
            // no paging headers.
            _KeyMarker = Marker;
            _MaxKeys = MaxKeys;
            object o = HttpGet(UserEndPoint + "dir/" + Path + "?f=" + FolderOnly.ToString().ToLower(), typeof(DirResult), "DirResult");
            _KeyMarker = null;
            _MaxKeys = 0;
            // HttpGet gives back the DirResult, the WebException message as a string, or null when
            // no DirResult element is found. Null becomes a failed result whose Reason is null.
            return o as DirResult ?? new DirResult { Success = false, Reason = o as string };
        }

        public Result Storage_MkDir(string Path)
        {
            WebRequest webRequest = WebRequest.Create(UserEndPoint + "dir/" + Path);
            webRequest.Method = "PUT";
            // The PUT carries no body, so its length is declared as zero explicitly.
            webRequest.ContentLength = 0;
            AddHeaders(webRequest);
            // GetObjectFromResponse matches the tag only in the tempuri.org namespace. This call
            // also skips the x-glad-domainid, x-glad-newname and x-glad-copyonly headers, which
            // only Call adds.
            object o = GetObjectFromResponse(typeof(Result), "MkDirResult", webRequest);
            return o as Result ?? new Result { Success = false, Reason = o as string };
        }

        /// <summary>
        /// A client of the namespace service: the caller sets UserEndPoint and the token.
        /// </summary>
        public WcfClientLibStorage()
        {
        }

        /// <summary>
        /// A client of a storage service for a domain's storage; the domain travels in
        /// x-glad-domainid.
        /// </summary>
        public WcfClientLibStorage(string Token, string StoreConfigXml, Guid DomainId) : this(Token, StoreConfigXml)
        {
            _DomainId = DomainId;
        }

        /// <summary>
        /// Guid.Empty means no x-glad-domainid header is sent.
        /// </summary>
        Guid _DomainId = Guid.Empty;

        /// <summary>
        /// Reads the result element named ObjectTag whatever its namespace: the storage services
        /// answer wrapped results in tempuri.org and bare ones in none.
        /// </summary>
        static object Send(WebRequest webRequest, Type ObjectType, string ObjectTag)
        {
            // Returns the first matching element in document order, null when none matches, or the
            // WebException message string when the request fails.
            try
            {
                using (WebResponse resp = webRequest.GetResponse())
                using (XmlReader reader = XmlReader.Create(resp.GetResponseStream()))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.LocalName == ObjectTag)
                            return new DataContractSerializer(ObjectType, ObjectTag, reader.NamespaceURI).ReadObject(reader);
                    }
                    return null;
                }
            }
            catch (WebException we)
            {
                // The error response is closed so that its connection is released for later
                // requests.
                if (we.Response != null) we.Response.Close();
                return we.Message;
            }
        }

        /// <summary>
        /// T must derive from Result and have a parameterless constructor, so that a failure can
        /// still be returned as a T.
        /// </summary>
        T Call<T>(string Method, string Uri, string ObjectTag, string Body = null) where T : Result, new()
        {
            WebRequest webRequest = WebRequest.Create(UserEndPoint + Uri);
            webRequest.Method = Method;
            AddHeaders(webRequest);
            if (_DomainId != Guid.Empty) webRequest.Headers["x-glad-domainid"] = _DomainId.ToString();
            if (_NewName != null) webRequest.Headers["x-glad-newname"] = _NewName;
            if (_CopyOnly) webRequest.Headers["x-glad-copyonly"] = "true";
            // A body gets a content type and an exact length. A GET without a body leaves
            // ContentLength unset, while any other method without a body declares zero.
            if (Body != null)
            {
                byte[] b = Encoding.UTF8.GetBytes(Body);
                webRequest.ContentType = "application/xml; charset=utf-8";
                webRequest.ContentLength = b.Length;
                // The request stream is written and closed before Send calls GetResponse.
                using (Stream s = webRequest.GetRequestStream()) s.Write(b, 0, b.Length);
            }
            else if (Method != "GET")
                webRequest.ContentLength = 0;
            object o = Send(webRequest, typeof(T), ObjectTag);
            // A string from Send becomes the failure's Reason. A null from Send gives Success
            // false with Reason null.
            return o as T ?? new T { Success = false, Reason = o as string };
        }

        static string Wrap(string Op, params string[] Fields)
        {
            StringBuilder sb = new StringBuilder("<" + Op + " xmlns=\"" + defaultns + "\">");
            for (int i = 0; i < Fields.Length; i += 2)
                if (Fields[i + 1] != null)
                    sb.Append("<" + Fields[i] + ">" + System.Security.SecurityElement.Escape(Fields[i + 1]) + "</" + Fields[i] + ">");
            return sb.Append("</" + Op + ">").ToString();
        }

        /// <summary>A '#' (the version suffix) would end the URL's path: it goes escaped.</summary>
        static string Enc(string Path)
        {
            // Null becomes empty, and only '#' is escaped, so "a/b.txt#3" becomes "a/b.txt%233"
            // and every other character passes through unchanged.
            return (Path ?? "").Replace("#", "%23");
        }

        public UploadResult Storage_CreateUploadSession(string Path, string UserAgent)
        {
            // The path goes through Enc only, while the user agent is fully URL-encoded because it
            // sits in the query string.
            return Call<UploadResult>("PUT", "session/" + Enc(Path) + (UserAgent == null ? "" : "?u=" + HttpUtility.UrlEncode(UserAgent)), "UploadResult");
        }

        public DownloadResult Storage_CreateDownloadSession(string Path)
        {
            return Call<DownloadResult>("GET", "session/" + Enc(Path), "DownloadResult");
        }

        public Result Storage_RmDir(string Path)
        {
            return Call<Result>("DELETE", "dir/" + Enc(Path), "RmDirResult");
        }

        public Result Storage_DeleteFile(string Path)
        {
            return Call<Result>("DELETE", "file/" + Enc(Path), "DeleteFileResult");
        }

        public Result Storage_Rename(string Path, string Name)
        {
            // The new name is URL-encoded in the query, while the path is only '#'-escaped.
            return Call<Result>("PUT", "rename/" + Enc(Path) + "?name=" + HttpUtility.UrlEncode(Name), "RenameResult");
        }

        public BasicFileInfo Storage_GetBasicFileInfo(string Path)
        {
            return Call<BasicFileInfo>("GET", "fileinfo/" + Enc(Path), "GetBasicFileInfoResult");
        }

        public QuotaResult ReportChange(bool AddOrDelete, string Path, long OldSize, long NewSize)
        {
            // The path field is sent as lowercase "path", unlike the other field names. The
            // boolean is sent as "true" or "false".
            return Call<QuotaResult>("POST", "reportchange", "ReportChangeResult", Wrap("ReportChange", "AddOrDelete", AddOrDelete ? "true" : "false",
                "path", Path, "OldSize", OldSize.ToString(), "NewSize", NewSize.ToString()));
        }

        public Result FireChangeNotification(string OpType, string Target, string Desc)
        {
            return Call<Result>("POST", "firechangenotification", "FireChangeNotificationResult", Wrap("FireChangeNotification", "OpType", OpType, "Target", Target, "Desc", Desc));
        }

        /// <summary>
        /// These two fields are read only by Call and set only by the two move methods.
        /// </summary>
        string _NewName = null;
        bool _CopyOnly = false;

        /// <summary>
        /// Moves (or copies) a file to NewName in the same storage.
        /// </summary>
        public Result Storage_MoveFile(string Path, string NewName, bool CopyOnly)
        {
            // The fields are set before Call reads them and cleared afterwards, so later calls
            // don't send the move headers.
            _NewName = NewName;
            _CopyOnly = CopyOnly;
            Result r = Call<Result>("PUT", "movefile/" + Enc(Path), "MoveFileResult");
            _NewName = null;
            _CopyOnly = false;
            return r;
        }

        public Result Storage_MoveFolderFiles(string Folder, string NewFolder, bool CopyOnly)
        {
            _NewName = NewFolder;
            _CopyOnly = CopyOnly;
            Result r = Call<Result>("PUT", "movefolderfiles/" + Enc(Folder), "MoveFolderFilesResult");
            _NewName = null;
            _CopyOnly = false;
            return r;
        }

        public StoragePluginInfo Storage_GetStoragePluginInfo()
        {
            return Call<StoragePluginInfo>("GET", "storageplugininfo", "GetStoragePluginInfoResult");
        }

        /// <summary>A ticket (in Context) for the address, from the namespace service (getrawticket).</summary>
        public Result Storage_GetTicket(string Url)
        {
            return Call<Result>("POST", "getrawticket", "GetRawTicketResult", Wrap("GetRawTicket", "Uri", Url));
        }

        /// <summary>Asks the namespace service (wipedevice) to wipe the device's files at its next report.</summary>
        public Result User_WipeDevice(string DeviceId)
        {
            return Call<Result>("POST", "wipedevice", "WipeDeviceResult", Wrap("WipeDevice", "DeviceId", DeviceId));
        }

        /// <summary>
        /// Signs a user up at a storage service (its signupservice, with the system token): the service
        /// makes the user's storage from Info and answers its descriptor in Context. UserMgmtRoot is
        /// the user management service the storage service asks.
        /// </summary>
        public Result Storage_SignupService(string DomainUser, SignupInfo Info, string UserMgmtRoot)
        {
            return Call<Result>("POST", "signupservice", "SignupServiceResult",
                Wrap("SignupService", "DomainUser", DomainUser, "Descriptor", Info.toXml(), "WcfEndPoint", UserMgmtRoot));
        }

        public Result Storage_SignupServiceEx(string DomainUser, SignupInfo Info, string UserMgmtRoot)
        {
            // Makes exactly the same request as Storage_SignupService.
            return Storage_SignupService(DomainUser, Info, UserMgmtRoot);
        }

        #region The namespace's file metadata, for the portal's file panel
        /// <summary>
        /// Separates the description from the comment lines inside the Reason that
        /// Storage_LoadMetaData returns.
        /// </summary>
        const string CommentMarker = "{FD748502-901E-4A5C-B5B4-198275E8ACA6}";

        /// <summary>
        /// The file's meta as the panel reads it: Reason holds the description, the comment
        /// marker, then the comment lines ("user\ttime\tcomment").
        /// </summary>
        public Result Storage_LoadMetaData(string Path)
        {
            // The service answers the description in Context and the comment lines in Reason,
            // which are rebuilt below.
            Result r = Call<Result>("POST", "loadmetafile", "LoadMetaFileResult", Wrap("LoadMetaFile", "Path", Path));
            if (!r.Success)
                return r;
            // A null description becomes empty, so Reason always starts with the marker.
            StringBuilder sb = new StringBuilder((r.Context ?? "") + CommentMarker);
            foreach (string line in (r.Reason ?? "").Split('\n'))
            {
                // The split is limited to three columns, so tabs inside the comment text survive.
                // Lines with fewer than three columns are dropped. The first two columns are
                // swapped: "T\tU\tC" becomes "U\tT\tC\n".
                string[] cols = line.Split(new char[] { '\t' }, 3);
                if (cols.Length == 3)
                    sb.Append(cols[1] + "\t" + cols[0] + "\t" + cols[2] + "\n");
            }
            return new Result { Success = true, Reason = sb.ToString() };
        }

        public Result Storage_UpdateDescription(string Path, string Desc)
        {
            return Call<Result>("POST", "updatedescription", "UpdateDescriptionResult", Wrap("UpdateDescription", "Path", Path, "Desc", Desc));
        }

        public Result Storage_AddComment(string Path, string User, string Comment)
        {
            return Call<Result>("POST", "addcomment", "AddCommentResult", Wrap("AddComment", "Path", Path, "User", User, "Comment", Comment));
        }

        public Result Storage_LockFile(string Path, string FullName, string Email, string UserId)
        {
            return Call<Result>("POST", "lockfile", "LockFileResult", Wrap("LockFile", "Path", Path, "FullName", FullName, "Email", Email, "UserId", UserId));
        }

        public Result Storage_WhoHasLockFile(string Path)
        {
            return Call<Result>("POST", "whohaslockfile", "WhoHasLockFileResult", Wrap("WhoHasLockFile", "Path", Path));
        }

        public Result Storage_UnLockFile(string Path, string UserId)
        {
            return Call<Result>("POST", "unlockfile", "UnLockFileResult", Wrap("UnLockFile", "Path", Path, "UserId", UserId));
        }

        public FileResolveResult Storage_ResolveFile(string Path)
        {
            return Call<FileResolveResult>("POST", "resolvefile", "ResolveFileResult", Wrap("ResolveFile", "Path", Path));
        }

        public TallanorFolderInfo Storage_GetFolderInfo(string Path)
        {
            return Call<TallanorFolderInfo>("POST", "getfolderinfo", "GetFolderInfoResult", Wrap("GetFolderInfo", "Path", Path));
        }

        public Result GetDisplayName(string UserId)
        {
            return Call<Result>("POST", "getdisplaynamexml", "GetDisplayNameXMLResult", Wrap("GetDisplayNameXML", "UserId", UserId));
        }

        /// <summary>
        /// Path's changes in this hour's change log of the caller's domain, newest first, at most
        /// Count.
        /// </summary>
        public TallanorChangesResult Storage_GetFileChanges(string Path, int Count)
        {
            // The log name comes from the local clock, formatted as yyyy_MM_dd_HH. At 14:05 the
            // name ends in "_14", so only changes logged in the current hour are searched.
            Result r = Call<Result>("POST", "loadchangelog", "LoadChangeLogResult", Wrap("LoadChangeLog", "LogName", DateTime.Now.ToString("yyyy_MM_dd_HH")));
            if (!r.Success)
                return new TallanorChangesResult { Success = false, Reason = r.Reason };
            // Slashes are trimmed at both ends of both sides, so "/a/b/" matches a logged "a/b".
            string target = (Path ?? "").Trim('/');
            System.Collections.Generic.List<GladFileChangeEntry> changes = new System.Collections.Generic.List<GladFileChangeEntry>();
            foreach (string line in (r.Context ?? "").Split('\n'))
            {
                // Columns are time, user, action, path and trace. Lines with fewer than five
                // columns are skipped, and any extra columns are ignored.
                string[] cols = line.Split('\t');
                if (cols.Length < 5 || cols[3].Trim('/') != target)
                    continue;
                // Inserting at the front reverses the log's order, so the last matching line comes
                // first. The user column fills both AbbrevName and UserEmail.
                changes.Insert(0, new GladFileChangeEntry { TraceTime = cols[0], AbbrevName = cols[1], UserEmail = cols[1], Action = cols[2],
                    ResolvedFileName = cols[3], FileName = cols[3], Trace = cols[4] });
            }
            // Keeps the first Count entries; a Count of 0 gives an empty list. A negative Count
            // makes RemoveRange throw ArgumentOutOfRangeException.
            if (changes.Count > Count)
                changes.RemoveRange(Count, changes.Count - Count);
            return new TallanorChangesResult { Success = true, Changes = changes };
        }

        /// <summary>The file's versions (the namespace's getversionlist operation).</summary>
        public EnumFileVersionResult Storage_GetVersionList(string Path)
        {
            return Call<EnumFileVersionResult>("POST", "getversionlist", "GetVersionListResult", Wrap("GetVersionList", "Path", Path));
        }

        /// <summary>Makes the version at VersionPath the file's current content (restorefile).</summary>
        public Result Storage_RestoreFile(string VersionPath)
        {
            return Call<Result>("POST", "restorefile", "RestoreFileResult", Wrap("RestoreFile", "Path", VersionPath));
        }
        #endregion
    }
}
