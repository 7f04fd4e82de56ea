/*
 * Exposes folder and file operations on an S3-style object store as a per-call WCF REST service.
 * The operations list, create and remove folders, delete, rename, move and copy objects, and hand
 * out download links and upload sessions. Nearly every storage method takes the same route. The
 * path goes through GetRequestObjectPath. Credentials come from the x-glad-storeconfig header via
 * GetInfoFromHeader, and a null there becomes an auth failure. GetRealPath then prefixes the key
 * with the account folder, and a new client is opened and disposed per call. Folders are
 * zero-length objects whose key ends in "/", and listings use "/" as the delimiter so subfolders
 * come back as common prefixes. SignupService instead builds the account descriptor that later
 * calls send back in that header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.Web;
using Google.S3;
using Google.S3.Model;
using System.Net;
using System.IO;
using System.Diagnostics;
using VelteZo;

using user;

namespace VelteZo
{
    /// <summary>
    /// PerCall gives each request its own instance, and the class holds no fields, so Multiple
    /// concurrency shares no state between requests. Allowed permits ASP.NET compatibility, which
    /// is what fills HttpContext.Current; several methods below read request URLs and headers
    /// through it.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service1 : IVelteZo, IStorageService2, IStorageService
    {
        /// <summary>
        /// Diagnostic endpoint that echoes the full request URL and the caller's address. It makes
        /// no storage call and reads no credentials.
        /// </summary>
        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            // The address comes from the WCF remote endpoint property, so it is the immediate peer
            // of this service.
            string ip = GetIPAddressString();
            string CurReqString = HttpContext.Current.Request.Url.AbsoluteUri;
            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IMelbevexStorage @ " + ip;
        }

        /// <summary>
        /// Returns the raw x-glad-token header, or null when the header is absent. SignupService
        /// forwards it unchanged to UserMgmtLib.
        /// </summary>
        private static string GetTokenFromHeader()
        {
            string token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
            return token;
        }

        /// <summary>
        /// Returns the raw x-glad-systok header, or null when absent. It is only ever passed to
        /// AccessTicket.CheckSystemToken, both in SignupService and for the server-account markers
        /// in GetInfoFromHeader.
        /// </summary>
        private static string GetSysTokenFromHeader()
        {
            string token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
            return token;
        }

        /// <summary>
        /// Builds the storage descriptor for a new account and returns it as XML in Result.Context.
        /// The steps run in order: system token check, user metadata lookup through UserMgmtLib at
        /// WcfEndPoint, then folder creation. If the caller brings its own keys, Documents and
        /// Pictures are created with them. Otherwise a GUID folder with the same two subfolders is
        /// created with the server's configured keys, and the descriptor is returned with a marker
        /// in place of the keys.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
            Result result = new Result();

            string sysToken = GetSysTokenFromHeader();
            // A missing or rejected system token stops signup before any user or storage call is
            // made. The reason is the enum name "systemToken".
            if (user.AccessTicket.CheckSystemToken(sysToken) == false)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.systemToken.ToString();
                return result;
            }

            // This user token is not checked here. It is only attached to the UserMgmtLib client
            // so the metadata service can decide.
            string Token = GetTokenFromHeader();

            //GD Enterprise.
            if (string.IsNullOrEmpty(DomainUser) == true)
            {
                // An empty user name is replaced with "." before the metadata lookup. How "." is
                // resolved is up to UserMgmtLib.
                DomainUser = ".";
            }

            // The service's base URL is taken by cutting the request URL after its last "/". For
            // example "a/b/signupservice" becomes "a/b/". That value goes into the descriptor's
            // Endpoint so later calls are sent back to this service.
            string RedirEndpoint = HttpContext.Current.Request.Url.AbsoluteUri;
            int LS = RedirEndpoint.LastIndexOf("/");
            if (LS > 0)
                RedirEndpoint = RedirEndpoint.Substring(0, LS + 1);

            UserMgmtLib UMlib = new UserMgmtLib(WcfEndPoint);
            UMlib.x_glad_token = Token;

            // When the lookup fails, its Reason is passed through and Success is not set on the
            // result. No folders are created in that case.
            MetaResult mr = UMlib.User_GetMeta(DomainUser, Common.HomeStorageServiceString, "service_storage");
            if (mr.Success == false)
            {
                result.Reason = mr.Reason;
                return result;
            }

            string reason = mr.Reason;

            SignupInfo si = new SignupInfo();
            // Descriptor is the caller's signup XML. It decides between the two branches below and
            // may supply the service GUID.
            si.fromXml(Descriptor);

            VelteZoDescriptor gsd = null;

            // With the caller's own account, the descriptor keeps the caller's key, secret, bucket
            // and folder. Those are exactly what GetInfoFromHeader will use later, since the key
            // is not a marker.
            if (si.BringOwnAccount == true)
            {
                gsd = new VelteZoDescriptor();
                gsd.AccessKeyId = si.AccessKeyId;
                gsd.SecretKey = si.SecretKey;
                gsd.Bucket = si.Bucket;
                gsd.Folder = si.Folder;

                StorageInfo sinfo = new StorageInfo();
                sinfo.GSD = gsd;
                // The Result of each MkdirInternal call is not inspected. A Documents or Pictures
                // folder that already exists (dirExist or dirFileExist) therefore does not stop
                // signup.
                MkdirInternal("Documents", sinfo);
                MkdirInternal("Pictures", sinfo);
            }
            else
            {
                //Path Private folder here with Org Id and subfolder
                gsd = new VelteZoDescriptor();
                // A fresh GUID names the new private folder, so every signup on the server account
                // gets its own folder inside the shared bucket.
                string GUID = Guid.NewGuid().ToString();

                // These settings are the server's own credentials. They are used here to create
                // the folders and are substituted again per request by GetInfoFromHeader.
                string AccessKey = Utils.GetTallanorSetting("GCSAccessKey");
                string Secret = Utils.GetTallanorSetting("GCSSecret");
                string Bucket = Utils.GetTallanorSetting("GCSBucket");

                // When the GCSBucket2 setting is empty, the folders go into the same bucket as the
                // GCSBucket setting.
                string Bucket2 = Utils.GetTallanorSetting("GCSBucket2");
                if (string.IsNullOrEmpty(Bucket2) == true)
                    Bucket2 = Bucket;

                // This descriptor holds real credentials and is only used locally to create
                // folders. The paths passed below name the GUID folder explicitly.
                VelteZoDescriptor ugsd = new VelteZoDescriptor();
                ugsd.AccessKeyId = AccessKey;
                ugsd.SecretKey = Secret;
                ugsd.Bucket = Bucket2;

                StorageInfo sinfo = new StorageInfo();
                sinfo.GSD = ugsd;

                // The parent is created before its subfolders. Each call lists its own prefix
                // first and refuses to overwrite something that is already there.
                MkdirInternal(GUID, sinfo);
                MkdirInternal(GUID + "/Documents", sinfo);
                MkdirInternal(GUID + "/Pictures", sinfo);

                // The returned descriptor carries the "*gcs2" marker and a null secret, so no key
                // leaves the server. GetInfoFromHeader swaps in the configured key and secret on
                // each later request. It keeps this Bucket (Bucket2) and this GUID Folder, which
                // scopes the account to its own folder.
                gsd.AccessKeyId = "*gcs2";
                gsd.SecretKey = null;
                gsd.Bucket = Bucket2;
                gsd.Folder = GUID;
            }
            // Both branches receive the same type value and the Endpoint computed from the request
            // URL.
            gsd.ServiceType = 9;
            gsd.Endpoint = RedirEndpoint;
            // A signup without a service GUID falls back to Common.GooglePlugin, so the descriptor
            // always carries one.
            if (si.ServiceGuid == Guid.Empty)
                si.ServiceGuid = Common.GooglePlugin;

            gsd.Guid = si.ServiceGuid.ToString();

            // Success is set only here, after the folder calls. Their individual outcomes do not
            // change it.
            string XMLString = gsd.toXml();
            result.Context = XMLString;
            result.Success = true;
            return result;
        }

        /// <summary>
        /// Logs the request and returns a new Result with no fields set. None of the parameters are
        /// read.
        /// </summary>
        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CancelService(string Token, string DomainUser, string License)
        {
            Utils.log("Cancel Service Request");
            Result r = new Result();
            return r;
        }

        /// <summary>
        /// Picks the object path for a request. The URL-decoded x-glad-altpath header wins over the
        /// URL segment whenever it is non-empty, which allows paths that the UriTemplate cannot
        /// carry. In either case at most one leading "/" is removed. For example a header
        /// "/a%20b/c.txt" gives "a b/c.txt". A null DefaultPath with no header is returned as null.
        /// </summary>
        private string GetRequestObjectPath(string DefaultPath)
        {
            //For NCM support we do not want to encode the Path to much since in Path mode that should be a URL normalized string.
            string NCMPath = System.Web.HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);

            // An empty header counts as absent, so the URL path is used.
            if (string.IsNullOrEmpty(NCMPath) == false)
            {
                if (NCMPath.StartsWith("/") == true) //Since we get the path from the  header
                {
                    NCMPath = NCMPath.Substring(1);
                }

                return NCMPath;
            }
            else
            {
                // Only one slash is stripped: "//x" becomes "/x". Dir and
                // CreateDownloadSessionCommon therefore strip a second one themselves.
                if (DefaultPath != null && DefaultPath.StartsWith("/") == true) //Normal way of inforcing the rule that DefaultPath is passed by parameter
                {
                    DefaultPath = DefaultPath.Substring(1);
                }

                return DefaultPath;
            }
        }

        /// <summary>
        /// Diagnostic endpoint that formats its two bound parameters back to the caller. It does
        /// not touch storage.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value, folder);
        }
        /// <summary>
        /// Same diagnostic as HelloWorld2 with a different label. No credentials or storage are
        /// involved.
        /// </summary>
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            string ip = GetIPAddressString();
            string CurReqString = HttpContext.Current.Request.Url.AbsoluteUri;
            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(google stor) @ " + ip;
        }

        /// <summary>
        /// Reads the client address from the incoming WCF message properties of the current
        /// operation. It can only be called while a WCF operation is in progress.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext ocx = OperationContext.Current;
            System.ServiceModel.Channels.MessageProperties props = ocx.IncomingMessageProperties;

            // The lookup uses the property's well-known name. The "as" cast yields null when the
            // property holds another type.
            System.ServiceModel.Channels.RemoteEndpointMessageProperty endpoint =
               props[System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name] as System.ServiceModel.Channels.RemoteEndpointMessageProperty;

            string clientAddr = endpoint.Address;
            return clientAddr;
        }
        #region Directory

        /// <summary>
        /// JSON form of Dir. Paging headers, the folderonly flag and every result field are the
        /// same.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(string path, bool folderonly)
        {
            return Dir(path, folderonly);
        }

        /// <summary>
        /// Joins the account folder in front of a request path, so each client sees only its
        /// folder. For folder "u1" and path "docs/a.txt" it gives "u1/docs/a.txt". An empty or null
        /// path gives "u1/", which is how Dir lists the account root. Without a StorageInfo or
        /// folder, the path is returned untouched, and that includes null.
        /// </summary>
        static private string GetRealPath(string path, StorageInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.folder))
            {
                return path;
            }

            // The single Replace collapses the doubled slash when the folder already ends in "/".
            // For example "u1/" + "/" + "a" gives "u1//a", which becomes "u1/a".
            path = info.folder + "/" + path;
            path = path.Replace("//", "/");
            return path;
        }


        /// <summary>
        /// Turns the x-glad-storeconfig XML into credentials for this request, or returns null.
        /// Every storage endpoint treats null as an auth failure: a missing header, or a
        /// server-account marker sent without a valid system token. Any other AccessKeyId is used
        /// as the caller's own key with its secret, bucket and folder unchanged.
        /// </summary>
        private StorageInfo GetInfoFromHeader()
        {
            StorageInfo info = new StorageInfo();

            string header = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];

            // With no header at all, the method returns before parsing anything.
            if (header == null)
            {
                return null;
            }

            VelteZoDescriptor descriptor = new VelteZoDescriptor();
            descriptor.fromXml(header);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if ((descriptor.AccessKeyId == "*gcs" || descriptor.AccessKeyId == "*gcs2") && user.AccessTicket.CheckSystemToken(GetSysTokenFromHeader()) == false)
            {
                return null;
            }

            // "*gcs" takes key, secret and bucket from settings, so only the descriptor's folder
            // is kept from the caller.
            if (descriptor.AccessKeyId == "*gcs")
            {
                string AccessKey = Utils.GetTallanorSetting("GCSAccessKey");
                string Secret = Utils.GetTallanorSetting("GCSSecret");
                string Bucket = Utils.GetTallanorSetting("GCSBucket");

                descriptor.AccessKeyId = AccessKey;
                descriptor.SecretKey = Secret;
                descriptor.Bucket = Bucket;
            }
            else if (descriptor.AccessKeyId == "*gcs2")  //retire GCS
            {
                // "*gcs2" replaces only key and secret. The bucket and folder stay as
                // SignupService wrote them, usually Bucket2 and the account's GUID folder.
                string AccessKey = Utils.GetTallanorSetting("GCSAccessKey");
                string Secret = Utils.GetTallanorSetting("GCSSecret");
                descriptor.AccessKeyId = AccessKey;
                descriptor.SecretKey = Secret;
            }
            // The descriptor, with any marker already replaced by real settings, becomes the
            // StorageInfo that supplies accesskey, secretkey, bucket and folder to the callers.
            info.GSD = descriptor;

            return info;
        }

        /// <summary>
        /// Lists one folder level. Prefix path/ with delimiter "/" returns subfolders as
        /// CommonPrefixes and direct children as objects. The key-marker and max-keys headers drive
        /// paging. The NextMarker sent back is URL-encoded so the client can return it unchanged in
        /// key-marker, where it is decoded again. Subfolders are listed first, then files.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(string path, bool folderonly)
        {
            path = GetRequestObjectPath(path);
            // GetRequestObjectPath has already removed one leading slash, so this second strip
            // turns "//docs" into "docs".
            if (path != null && path.StartsWith("/") == true)
            {
                path = path.Substring(1);
            }

            DirResult result = new DirResult();

            // Credentials are resolved before any header parsing. A failure reports
            // AuthNotAvailableFromClient.
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            // Both paging headers are optional. A missing marker starts from the beginning of the
            // folder.
            string marker = WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            string maxkeys = WebOperationContext.Current.IncomingRequest.Headers["max-keys"];

            if (string.IsNullOrEmpty(marker) == false)
            {
                // When decoding throws, the exception is swallowed and the marker is used exactly
                // as received.
                try
                {
                    //Hmm Google uplaod does not work with UrlDecode ("+" needs to be preserved) but if not used then the "%XX" does not work
                    //And GCE Resume URI returns "+' if we leave UrlEncode without UrlDecode will the URI may contain "+"
                    //We suspect UrlEncode seesm to be ok since its Header coded anyway??
                    marker = HttpUtility.UrlDecode(marker);
                }
                catch (Exception)
                {
                }
            }

            // An absent or non-numeric max-keys parses to 0. Zero or a negative value leaves the
            // page size to the store's default.
            int MaxKeys = 0;
            Int32.TryParse(maxkeys, out MaxKeys);

            ListObjectsResponse response = null;
            // Each request creates and disposes its own client, so nothing is shared between
            // concurrent calls.
            using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
            {
                ListObjectsRequest request = new ListObjectsRequest();
                request.WithBucketName(StorageInfo.bucket).WithDelimiter("/");
                if (string.IsNullOrEmpty(marker) == false)
                {
                    request.WithMarker(marker);
                }

                if (MaxKeys > 0)
                {
                    request.WithMaxKeys(MaxKeys);
                }

                // The trailing "/" makes the prefix match only the inside of the folder. Without
                // it, "doc" would also match a sibling such as "docs/". Null or empty lists the
                // account root.
                if (string.IsNullOrEmpty(path) == false)
                {
                    path += "/";
                }
                // GetRealPath adds the account folder. With folder "u1", "docs/" becomes
                // "u1/docs/", and an empty path becomes "u1/".
                request.WithPrefix(GetRealPath(path, StorageInfo));

                try
                {
                    // A listing failure returns the exception message with Success not set and no
                    // contents.
                    response = client.ListObjects(request);
                }
                catch (Exception e)
                {
                    result.Reason = e.Message;
                    return result;
                }
            }

            // IsTruncated tells the client more pages exist. The marker is encoded only when the
            // store returned one.
            result.IsTruncated = response.IsTruncated;
            result.Marker = response.NextMarker;
            if (string.IsNullOrEmpty(result.Marker) == false)
            {
                result.Marker = HttpUtility.UrlEncode(response.NextMarker);
            }
            // Path is the client's path with the trailing "/" added and without the account
            // folder. For example "docs" becomes "docs/".
            result.Path = path;
            result.Contents = new System.Collections.Generic.List<FileNode>();

            // Every common prefix is a subfolder. Entries whose FileNode key comes out empty are
            // dropped.
            foreach (string s in response.CommonPrefixes)
            {
                FileNode node = new FileNode(s);
                if (string.IsNullOrEmpty(node.Key) == false)
                    result.Contents.Add(node);
            }

            // Folder-only listings stop here and skip the objects entirely.
            if (folderonly == true)
            {
                result.Success = true;
                return result;
            }

            // Only the last segment of each key is shown, so "u1/docs/a.txt" appears as "a.txt".
            foreach (S3Object o in response.S3Objects)
            {
                FileNode node = new FileNode();
                string k = o.Key;
                int index = k.LastIndexOf("/");
                if (index >= 0)
                {
                    k = k.Substring(index + 1);
                }

                // The folder's own marker, "u1/docs/" with size 0, reduces to an empty name and is
                // hidden from its own listing.
                if (k.Length == 0 && o.Size == 0)
                {
                    continue;
                }

                node.ETag = o.ETag;
                node.Key = k;
                node.LastModified = o.LastModified;
                node.Size = o.Size;
                // Because empty zero-size keys were skipped above, this flag is only true for keys
                // ending in "/" with a non-zero size.
                node.IsFolder = o.Key.EndsWith("/");
                //Duplicate logic for discover virtual folders S3 should return them in CommonPrefixes
                if (node.Size == 0 && node.Key.EndsWith("_$folder$") == true) // Google Specific Marker
                {
                    // The suffix is 9 characters long. "pics_$folder$" becomes "pics", while a
                    // bare "_$folder$" adds nothing. The scan of CommonPrefixes stops the same
                    // folder from appearing twice when the store also returned it as a prefix.
                    if (node.Key.Length > 9) //Google Add a Suffix
                    {
                        node.Key = node.Key.Substring(0, node.Key.Length - 9);
                        bool Already = false;
                        foreach (string s in response.CommonPrefixes)
                        {
                            if (node.Key == new FileNode(s).Key)
                            {
                                Already = true;
                                break;
                            }
                        }
                        if (Already == false)
                        {
                            FileNode node2 = new FileNode(node.Key);
                            result.Contents.Add(node2);
                        }
                    }
                    continue;
                }
                result.Contents.Add(node);
            }

            result.Success = true;
            return result;
        }


        //If needed we can add XML and ATOM support here
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MkDir(string path)
        {
            // Creates a folder at the normalized path. Only one leading slash is stripped here.
            // Credentials are checked before the shared MkdirInternal runs.
            path = GetRequestObjectPath(path);
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                Result badresult = new Result();
                badresult.Success = false;
                badresult.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return badresult;
            }

            return MkdirInternal(path, StorageInfo);
        }

        /// <summary>
        /// Creates a folder by writing an empty object whose key ends in "/". It is static so
        /// SignupService can call it with a StorageInfo built in code. A null or empty path counts
        /// as the root and succeeds without any storage call. Exceptions are reported only through
        /// Reason.
        /// </summary>
        public static Result MkdirInternal(string path, StorageInfo StorageInfo)
        {
            Result result = new Result();
            try
            {
                if (string.IsNullOrEmpty(path) == true)
                {
                    result.Success = true;
                    return result;
                }

                // The listing prefix always ends in one "/", so "docs" and "docs/" check the same
                // prefix.
                string name = path;
                if (name.EndsWith("/") == false)
                {
                    name += "/";
                }

                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    // Listing the folder's own prefix detects anything already there. Subfolders
                    // report dirExist. Any object reports dirFileExist, and that includes the
                    // marker of an existing empty folder, since a key equal to the prefix is
                    // listed as an object.
                    ListObjectsRequest listrequest = new ListObjectsRequest();
                    listrequest.WithBucketName(StorageInfo.bucket).WithDelimiter("/");
                    listrequest.WithPrefix(GetRealPath(name, StorageInfo));

                    ListObjectsResponse lres = client.ListObjects(listrequest);
                    if (lres.CommonPrefixes != null && lres.CommonPrefixes.Count != 0)
                    {
                        result.Success = false;
                        result.Reason = FAILED_REASON.dirExist.ToString("f");
                        return result;
                    }
                    if (lres.S3Objects != null && lres.S3Objects.Count != 0)
                    {
                        result.Success = false;
                        result.Reason = FAILED_REASON.dirFileExist.ToString("f");
                        return result;
                    }


                    // The new key is the real path followed by "/". The empty MemoryStream gives
                    // the object zero length, which is the shape Dir treats as a folder.
                    Google.S3.Model.PutObjectRequest request = new Google.S3.Model.PutObjectRequest();
                    request.WithBucketName(StorageInfo.bucket).WithKey(GetRealPath(path, StorageInfo) + "/");
                    request.InputStream = new MemoryStream();

                    PutObjectResponse response = client.PutObject(request);
                    result.Success = true;
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }

        //We reserve the right to return XML as well as JSON feedback to the client not sure it is needed for JSON it is probably much simpler

        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(string path)
        {
            return MkDir(path);
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result RmDir(string path)
        {
            // Deletes a folder and its direct files, but only when it has no subfolders. Up to 100
            // keys are listed and each one is deleted in turn. A folder that does not exist lists
            // nothing and reports success.
            path = GetRequestObjectPath(path);
            Result result = new Result();
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    // This is both the page size and a countdown. After the 100th delete it
                    // reaches 0 and dirTooBig is returned, even when those 100 keys were the whole
                    // folder. Deletes already made are not undone.
                    int MaxKeys = 100;
                    ListObjectsRequest request = new ListObjectsRequest();
                    request.WithBucketName(StorageInfo.bucket).WithDelimiter("/").WithMaxKeys(MaxKeys);
                    request.WithPrefix(GetRealPath(path, StorageInfo) + "/");
                    ListObjectsResponse response = client.ListObjects(request);
                    // Any subfolder blocks the removal before anything is deleted.
                    if (response.CommonPrefixes != null && response.CommonPrefixes.Count != 0)
                    {
                        result.Success = false;
                        result.Reason = FAILED_REASON.dirNotempty.ToString("f");
                        return result;
                    }

                    // The folder's own "path/" marker is among the listed objects, so deleting
                    // them all removes the folder as well.
                    foreach (S3Object o in response.S3Objects)
                    {
                        DeleteObjectRequest del = new DeleteObjectRequest();
                        del.WithBucketName(StorageInfo.bucket).WithKey(o.Key);
                        DeleteObjectResponse delRes = client.DeleteObject(del);
                        MaxKeys--;
                        if (MaxKeys <= 0)
                        {
                            //we reach some maximum.All those dir with more than 100 files are not deletable!
                            result.Success = false;
                            result.Reason = FAILED_REASON.dirTooBig.ToString("f");
                            return result;
                        }
                    }

                    result.Success = true;
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRmDir(string path)
        {
            return RmDir(path);
        }


        #endregion

        #region File

        /// <summary>
        /// Deletes the single object at the normalized path. Credentials are checked first, and an
        /// exception comes back only as Reason.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(string path)
        {
            Result result = new Result();
            path = GetRequestObjectPath(path);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    // HeadFileSize swallows its own errors and returns 0, so a missing object does
                    // not stop the delete.
                    long filesize = HeadFileSize(path, StorageInfo, client);

                    DeleteObjectRequest request = new DeleteObjectRequest();
                    request.WithBucketName(StorageInfo.bucket).WithKey(GetRealPath(path, StorageInfo));
                    DeleteObjectResponse response = client.DeleteObject(request);

                    result.Success = true;
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonDeleteFile(string path)
        {
            return DeleteFile(path);
        }


        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRename(string path, string name)
        {
            return Rename(path, name);
        }

        /// <summary>
        /// Renames within the same parent folder by copying and then deleting. First it decides
        /// whether the path is a folder, and a folder must be empty apart from its marker. Next the
        /// destination must be free. The copy is checked by a listing before the source is deleted,
        /// so a failed copy leaves the source in place. For folders, only the "/" marker object is
        /// copied and deleted.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(string path, string name)
        {
            Result result = new Result();

            // A non-empty x-glad-newname header replaces the query value after URL-decoding, which
            // allows names the query string cannot carry.
            string newname_header = HttpContext.Current.Request.Headers["x-glad-newname"];
            if (string.IsNullOrEmpty(newname_header) == false)
            {
                name = HttpUtility.UrlDecode(newname_header);
            }

            path = GetRequestObjectPath(path);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            // From here on every key is a full key including the account folder, so all the prefix
            // comparisons below work on real keys.
            path = GetRealPath(path, StorageInfo);
            string isfolder = path + "/";

            try
            {
                // With path "u1/docs/old" and name "new", topath becomes "u1/docs/new" and
                // isfolder becomes "old/". With no slash after position 0, topath is just the name
                // and isfolder stays path + "/".
                int index = path.LastIndexOf('/');
                string topath = name;
                if (index > 0)
                {
                    topath = path.Substring(0, index + 1) + name;
                    isfolder = path.Substring(index + 1) + "/";
                }

                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    //Check from
                    bool isfrompathfolder = false;

                    // Listing with prefix path and no trailing slash returns "path.../" groups.
                    // These are used to tell whether path itself names a folder.
                    ListObjectsRequest frequest = new ListObjectsRequest();
                    frequest.WithBucketName(StorageInfo.bucket).WithDelimiter("/");
                    frequest.WithPrefix(path);
                    ListObjectsResponse fres = client.ListObjects(frequest);

                    if (fres.CommonPrefixes.Count > 0)
                    {
                        foreach (string p in fres.CommonPrefixes)
                        {
                            if (p.Length < isfolder.Length)
                                continue;

                            if (p == isfolder)
                            {
                                isfrompathfolder = true;
                                break;
                            }

                            // This matches a prefix that ends in "/" + isfolder. For path
                            // "u1/docs/pics", the prefix "u1/docs/pics/" has lf = 13 - 5 = 8,
                            // dpart = "u1/docs/" and ds = "pics/", which is a match. The sibling
                            // "u1/docs/pics2/" gives dpart "u1/docs/p", which does not end in "/",
                            // so it is skipped.
                            int lf = p.Length - isfolder.Length;
                            string dpart = p.Substring(0, lf);

                            if (dpart.EndsWith("/") == false)
                                continue;
                            string ds = p.Substring(lf);
                            if (ds == isfolder)
                            {
                                isfrompathfolder = true;
                                break;
                            }

                        }
                    }

                    // A folder may only be renamed when empty. Any subfolder, or more than one
                    // object, is reported as toldNotempty. A single object that is not the
                    // folder's own marker is reported as dirNotempty.
                    if (isfrompathfolder == true)
                    {
                        string testpath = path;
                        if (testpath.EndsWith("/") == false)
                            testpath += "/";

                        ListObjectsRequest frequest2 = new ListObjectsRequest();
                        frequest2.WithBucketName(StorageInfo.bucket).WithDelimiter("/");
                        frequest2.WithPrefix(testpath);
                        ListObjectsResponse fres2 = client.ListObjects(frequest2);
                        if (fres2.CommonPrefixes.Count > 0 || fres2.S3Objects.Count > 1)
                        {
                            result.Success = false;
                            result.Reason = FAILED_REASON.toldNotempty.ToString();
                            return result;
                        }

                        if (fres2.CommonPrefixes.Count == 0 && fres2.S3Objects.Count == 1)
                        {
                            if (fres2.S3Objects[0].Key == testpath)
                            {

                            }
                            else
                            {
                                result.Success = false;
                                result.Reason = FAILED_REASON.dirNotempty.ToString("f");
                                return result;
                            }
                        }
                    }

                    //test for new file
                    ListObjectsRequest ttrequest = new ListObjectsRequest();
                    // For a folder the destination is checked as topath + "/". For a file it is
                    // checked as a plain prefix, so any existing key beginning with topath counts
                    // as taken.
                    ttrequest.WithBucketName(StorageInfo.bucket).WithDelimiter("/");
                    if (isfrompathfolder == true)
                    {
                        string testpath = topath;
                        if (testpath.EndsWith("/") == false)
                        {
                            testpath += "/";
                            ttrequest.WithPrefix(testpath);
                        }
                    }
                    else
                    {
                        ttrequest.WithPrefix(topath);
                    }


                    ListObjectsResponse ttres = client.ListObjects(ttrequest);
                    // Anything found at the destination stops the rename before the copy, so
                    // nothing is overwritten.
                    if (ttres.CommonPrefixes.Count > 0 || ttres.S3Objects.Count > 0)
                    {
                        result.Success = false;
                        result.Reason = "destination not available";
                        return result;
                    }

                    //copy
                    CopyObjectRequest copyRequest = new CopyObjectRequest();
                    // Source and destination are in the same bucket. A folder moves only its
                    // marker key, which is why it had to be empty.
                    copyRequest.WithSourceBucket(StorageInfo.bucket);
                    copyRequest.WithDestinationBucket(StorageInfo.bucket);
                    if (isfrompathfolder == true)
                    {
                        copyRequest.WithSourceKey(path + "/");
                        copyRequest.WithDestinationKey(topath + "/");
                    }
                    else
                    {
                        copyRequest.WithSourceKey(path);
                        copyRequest.WithDestinationKey(topath);
                    }

                    CopyObjectResponse copyres = client.CopyObject(copyRequest);

                    // This listing confirms the copy is visible at topath before the source is
                    // removed.
                    ttrequest = new ListObjectsRequest();
                    ttrequest.WithBucketName(StorageInfo.bucket).WithDelimiter("/");

                    ttrequest.WithPrefix(topath);

                    ttres = client.ListObjects(ttrequest);
                    if (ttres.CommonPrefixes.Count == 0 && ttres.S3Objects.Count == 0)
                    {
                        result.Success = false;
                        result.Reason = "rename copy failed";
                        return result;
                    }

                    // The delete runs only after the copy is confirmed. A failure here surfaces
                    // through the catch and leaves both keys in place.
                    DeleteObjectRequest delreq = new DeleteObjectRequest();
                    delreq.WithBucketName(StorageInfo.bucket);

                    if (isfrompathfolder == true)
                    {
                        delreq.WithKey(path + "/");
                    }
                    else
                    {
                        delreq.WithKey(path);
                    }

                    DeleteObjectResponse delres = client.DeleteObject(delreq);

                    result.Success = true;
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;

        }

        /// <summary>
        /// XML form of the download session. JsonCreateDownloadSession below shares the same
        /// CreateDownloadSessionCommon logic.
        /// </summary>
        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult CreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }

        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }


        /// <summary>
        /// Asks the storage client for a download session on the object. Failures are reported in
        /// the DownloadResult fields, not in the HTTP response. A caller whose x-glad-useragent
        /// header is "html4browser" is refused with unsupportedReadmode before any path or
        /// credential work. A missing store configuration sets StatusCode Forbidden on the result.
        /// </summary>
        private DownloadResult CreateDownloadSessionCommon(string path)
        {
            //plugins that has no browser capabilities
            string useragent = WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];
            DownloadResult response = new DownloadResult();

            if (useragent != null && useragent == "html4browser")
            {
                response.Success = false;
                response.Reason = FAILED_REASON.unsupportedReadmode.ToString("f");
                return response;
            }

            path = GetRequestObjectPath(path);

            // As in Dir, a second leading slash is stripped after GetRequestObjectPath.
            if (path != null && path.StartsWith("/") == true)
            {
                path = path.Substring(1);
            }

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                response.Success = false;
                response.StatusCode = HttpStatusCode.Forbidden;
                return response;
            }

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    Google.S3.Model.GetObjectRequest request = new Google.S3.Model.GetObjectRequest();
                    request.WithBucketName(StorageInfo.bucket).WithKey(GetRealPath(path, StorageInfo));

                    // The response object is replaced by the one returned from the client. The
                    // Date check below then runs only when that session succeeded.
                    response = client.GetObjectCreateSession(request);
                    if (response.Success == true)
                    {
                        bool found = false;
                        // Names are compared lower-case, so "Date" and "date" both count. When
                        // none is present, an entry with an empty value is appended, so Meta
                        // always lists a Date after a successful session.
                        foreach (NamedValue nv in response.Meta)
                        {
                            if (nv.Name.ToLower() == "date")
                            {
                                found = true;
                            }
                        }

                        if (found == false)
                        {
                            NamedValue nv = new NamedValue();
                            nv.Name = "Date";
                            nv.Value = "";
                            response.Meta.Add(nv);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                response.StatusCode = HttpStatusCode.BadRequest;
                response.StatusDescription = e.Message;
                response.Success = false;
                response.Reason = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns no body. On success the response carries status 200 and an AlternateUrl header
        /// holding a presigned GET link for the object. Missing credentials give 401 with
        /// AuthNotAvailableFromClient. An exception gives 400 with its message as the status
        /// description.
        /// </summary>
        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {
            Result result = new Result();

            path = GetRequestObjectPath(path);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return null;
            }

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();
                    request.WithBucketName(StorageInfo.bucket);
                    // The link expires 30 minutes after the current time, converted to UTC. A
                    // request at 10:00 local time gets a link valid until 10:30.
                    request.WithExpires(DateTime.Now.Add(new TimeSpan(0, 30, 0)).ToUniversalTime());
                    request.WithKey(GetRealPath(path, StorageInfo));
                    request.WithProtocol(Protocol.HTTP);
                    request.WithVerb(HttpVerb.GET);

                    // The presigned URL is signed with this request's credentials and uses plain
                    // HTTP.
                    string url = client.GetPreSignedURL(request);

                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("AlternateUrl", url);
                }
            }
            catch (Exception e)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }
            return null;
        }



        /// <summary>
        /// JSON front end for UploadFile. The "u" query value selects between the form-upload mode
        /// and the session mode.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }


        /// <summary>
        /// Starts an upload in one of two ways. For useragent "html4browser" it returns the fields
        /// of a browser form POST that uploads straight to the bucket: action URL, bucket, key,
        /// access key id, acl, optional Content-Type, policy, signature and redirect. For any other
        /// agent it asks the client for a PUT session. Failures show up in Status and NextStep.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult UploadFile(string path, string useragent)
        {
            UploadResult response = new UploadResult();
            // It is set here and again after the session call, because that call replaces the
            // whole response object.
            response.IsHomeDirectory = true;

            path = GetRequestObjectPath(path);


            StorageInfo StorageInfo = GetInfoFromHeader(); //Auth
            if (StorageInfo == null)
            {
                // Only Status is set here. Success and the HTTP status are left untouched.
                response.Status = HttpStatusCode.Forbidden.ToString();
                return response;
            }

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    //We can handle positive error or http error?
                    WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                    response.Status = "continue";
                    response.Success = true;
                    if (useragent == "html4browser")
                    {
                        response.NextStep = "formupload";
                        NamedValue action = new NamedValue();
                        action.Name = "action";
                        // The form action is the configured service URL, or a fixed default when
                        // the setting is null, followed by "/" and the bucket.
                        action.Value = (Utils.GetTallanorSetting("GoogleS3ServiceURL") ?? "http://commondatastorage.googleapis.com") + "/" + StorageInfo.bucket;
                        response.Para.Add(action);

                        NamedValue bukcet = new NamedValue();
                        bukcet.Name = "bucket";
                        bukcet.Value = StorageInfo.bucket;
                        response.Para.Add(bukcet);

                        NamedValue key = new NamedValue();
                        key.Name = "key";
                        // The key is the full real path without a trailing "/". For example
                        // "u1/docs/a.txt/" becomes "u1/docs/a.txt".
                        string realpath = GetRealPath(path, StorageInfo);
                        if (realpath.EndsWith("/") == true)
                            realpath = realpath.Substring(0, realpath.Length - 1);
                        key.Value = realpath;
                        response.Para.Add(key);

                        NamedValue AWSAccessKeyId = new NamedValue();
                        AWSAccessKeyId.Name = "AWSAccessKeyId";
                        AWSAccessKeyId.Value = StorageInfo.accesskey;
                        response.Para.Add(AWSAccessKeyId);

                        NamedValue acl = new NamedValue();
                        acl.Name = "acl";
                        acl.Value = "private";
                        response.Para.Add(acl);

                        // The content type is looked up from the path. The field is only added
                        // when a type is found, and the same value goes into the policy.
                        string mimetype = MimeType.GetMimeType(path);
                        if (string.IsNullOrEmpty(mimetype) == false)
                        {
                            NamedValue contenttype = new NamedValue();
                            contenttype.Name = "Content-Type";
                            contenttype.Value = mimetype;
                            response.Para.Add(contenttype);
                        }

                        // The policy binds the secret, bucket, key, the value 30 and the MIME
                        // type. Its string and signature are sent as the policy and signature
                        // fields.
                        S3UploadPolicy policy = new S3UploadPolicy(StorageInfo.secretkey, StorageInfo.bucket, (realpath == null ? "" : realpath),
                            30, mimetype);

                        NamedValue success_action_redirect = new NamedValue();
                        success_action_redirect.Name = "success_action_redirect";
                        success_action_redirect.Value = S3UploadPolicy.success_redirect;
                        response.Para.Add(success_action_redirect);

                        NamedValue policystring = new NamedValue();
                        policystring.Name = "policy";
                        policystring.Value = policy.PolicyString;
                        response.Para.Add(policystring);

                        NamedValue signature = new NamedValue();
                        signature.Name = "signature";
                        signature.Value = policy.PolicySignature;
                        response.Para.Add(signature);
                    }
                    else
                    {
                        Google.S3.Model.PutObjectRequest request = new Google.S3.Model.PutObjectRequest();
                        request.WithBucketName(StorageInfo.bucket).WithKey(GetRealPath(path, StorageInfo));

                        // The optional x-glad-contenttype header sets the stored object's content
                        // type in session mode.
                        string ContentType = WebOperationContext.Current.IncomingRequest.Headers["x-glad-contenttype"];
                        if (string.IsNullOrEmpty(ContentType) == false)
                            request.WithContentType(ContentType);

                        response = client.PutObjectCreateSession(request);
                        response.IsHomeDirectory = true;
                        // When the session says the client must send back headers, entries missing
                        // from the returned lists are added with empty values. That covers
                        // Content-Type, Content-MD5 and Date, matched without regard to case.
                        if (response.Success == true && response.NextStep == NEXT_STEP.sendbackwithheader.ToString("f"))
                        {
                            bool foundcontenttype = false;
                            bool foundmd5 = false;
                            bool founddate = false;
                            foreach (NamedValue nv in response.Meta)
                            {
                                if (nv.Name.ToLower() == "content-type")
                                {
                                    foundcontenttype = true;
                                }
                                else if (nv.Name.ToLower() == "content-md5")
                                {
                                    foundmd5 = true;
                                }
                                else if (nv.Name.ToLower() == "date")
                                {
                                    founddate = true;
                                }
                            }

                            if (foundcontenttype == false)
                            {
                                NamedValue nv = new NamedValue();
                                nv.Name = "Content-Type";
                                nv.Value = "";
                                response.Meta.Add(nv);
                            }

                            if (foundmd5 == false)
                            {
                                NamedValue nv = new NamedValue();
                                nv.Name = "Content-MD5";
                                nv.Value = "";
                                response.Para.Add(nv);
                            }

                            if (founddate == false)
                            {
                                NamedValue nv = new NamedValue();
                                nv.Name = "Date";
                                nv.Value = "";
                                response.Meta.Add(nv);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
                response.Status = "fail";
                response.NextStep = e.Message;
            }

            return response;
        }

        /// <summary>
        /// Reports size, ETag and Last-Modified for one object. It also answers whether the object
        /// exists.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public BasicFileInfo GetBasicFileInfo(string path)
        {
            BasicFileInfo result = new BasicFileInfo();
            path = GetRequestObjectPath(path);


            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    GetObjectMetadataRequest request = new GetObjectMetadataRequest();
                    request.WithBucketName(StorageInfo.bucket).WithKey(GetRealPath(path, StorageInfo));
                    // Last-Modified is copied as the raw header string, not parsed into a date.
                    GetObjectMetadataResponse response = client.GetObjectMetadata(request);

                    result.Success = true;
                    result.FileExist = true;
                    result.Size = response.ContentLength;
                    result.ETag = response.ETag;
                    //This is a string already!
                    result.LastModified = response.Headers["Last-Modified"];
                }
                return result;
            }
            catch (Google.S3.AmazonS3Exception)
            {
                // Any exception of the store's own type, not only a missing key, is reported as
                // Success with FileExist false. Other exceptions give Success false with their
                // message.
                result.Success = true;
                result.FileExist = false;
                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.Reason = e.Message;
                return result;
            }
        }

        #endregion File

        #region Helper

        /// <summary>
        /// Returns the object's content length using a metadata request on the caller's open
        /// client. Any error is written to Trace and yields 0, so a return of 0 can mean either an
        /// empty object or a failed lookup.
        /// </summary>
        static private long HeadFileSize(string path, StorageInfo StorageInfo, AmazonS3Client client)
        {
            long size = 0;
            try
            {
                GetObjectMetadataRequest request = new GetObjectMetadataRequest();
                request.WithBucketName(StorageInfo.bucket).WithKey(GetRealPath(path, StorageInfo));
                GetObjectMetadataResponse response = client.GetObjectMetadata(request);
                size = response.ContentLength;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                size = 0;
            }
            return size;
        }
        #endregion Helper

        #region Move

        /// <summary>
        /// Copies one object to the URL-decoded x-glad-newname path and then deletes the source,
        /// unless x-glad-copyonly is "true". Both paths get the account folder prefix. A response
        /// is treated as failed when its XML contains "&lt;Error&gt;". Success is set only when the
        /// copy, and the delete when one is made, both pass. Otherwise Success stays unset and
        /// Reason is empty, unless an exception supplied it.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefile/{*File}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MoveFile(string File)
        {
            Result result = new Result();
            //We can implement simple case when the move function has to deal with no move at all if the destination is the same

            string AfterDowldLink = HttpContext.Current.Request.Headers["x-glad-newname"];
            // The header is compared to "true" ignoring case, so "TRUE" also means copy only. Any
            // other value means move.
            string copyonly = HttpContext.Current.Request.Headers["x-glad-copyonly"];
            bool copyonly_bool = false;
            if (string.IsNullOrEmpty(copyonly) == false && string.Compare(copyonly, "true", true) == 0)
            {
                copyonly_bool = true;
            }
            // The destination header is checked before credentials, so a missing header reports
            // "Parameter missing" even without a store configuration.
            if (string.IsNullOrEmpty(AfterDowldLink) == true)
            {
                result.Reason = "Parameter missing";
                return result;
            }

            File = GetRequestObjectPath(File);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            // Source and destination both gain the account folder, which keeps the move inside
            // that folder.
            File = GetRealPath(File, StorageInfo);

            AfterDowldLink = HttpUtility.UrlDecode(AfterDowldLink);
            AfterDowldLink = GetRealPath(AfterDowldLink, StorageInfo);

            try
            {

                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    CopyObjectRequest request = new CopyObjectRequest();
                    request.WithSourceBucket(StorageInfo.bucket);
                    request.WithDestinationBucket(StorageInfo.bucket);
                    request.WithSourceKey(File);
                    request.WithDestinationKey(AfterDowldLink);

                    CopyObjectResponse response = client.CopyObject(request);
                    // The source is deleted only after the copy is confirmed, so a failed copy
                    // never loses it.
                    if (response != null && response.ResponseXml.IndexOf("<Error>") == -1)
                    {
                        //Delete the original File
                        if (copyonly_bool == true)
                        {
                            result.Success = true;
                        }
                        else
                        {
                            DeleteObjectRequest deletetrequest = new DeleteObjectRequest();
                            deletetrequest.WithBucketName(StorageInfo.bucket).WithKey(File);
                            DeleteObjectResponse deleteresponse = client.DeleteObject(deletetrequest);
                            if (deleteresponse != null && deleteresponse.ResponseXml.IndexOf("<Error>") == -1)
                            {
                                result.Success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Moves or copies the direct files of one folder to the folder named in x-glad-newname.
        /// Subfolders are not touched. Everything comes from a single listing with no marker, so
        /// only its first page is processed. The first failed copy or delete stops the loop, and
        /// objects already moved stay moved.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefolderfiles/{*Folder}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MoveFolderFiles(string Folder)
        {
            Result result = new Result();
            //We can implement simple case when the move function has to deal with no move at all if the destination is the same
            //Each call of this function is blocking

            string AfterDowldLink = HttpContext.Current.Request.Headers["x-glad-newname"];

            // The copyonly header is read the same way as in MoveFile: "true" in any case means
            // copy only.
            string copyonly = HttpContext.Current.Request.Headers["x-glad-copyonly"];
            bool copyonly_bool = false;
            if (string.IsNullOrEmpty(copyonly) == false && string.Compare(copyonly, "true", true) == 0)
            {
                copyonly_bool = true;
            }


            // A missing destination header returns "Parameter missing" before credentials are
            // resolved.
            if (string.IsNullOrEmpty(AfterDowldLink) == true)
            {
                result.Reason = "Parameter missing";
                return result;
            }

            Folder = GetRequestObjectPath(Folder);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AuthNotAvailableFromClient.ToString("f");
                return result;
            }

            Folder = GetRealPath(Folder, StorageInfo);

            AfterDowldLink = HttpUtility.UrlDecode(AfterDowldLink);
            AfterDowldLink = GetRealPath(AfterDowldLink, StorageInfo);

            try
            {

                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    int counter = 0;

                    ListObjectsRequest request = new ListObjectsRequest();
                    request.WithBucketName(StorageInfo.bucket).WithDelimiter("/");
                    // The listing covers only the folder's direct children. The folder's own
                    // marker "Folder/" is included.
                    request.WithPrefix(Folder + "/");

                    ListObjectsResponse response = client.ListObjects(request);
                    foreach (S3Object eachS3 in response.S3Objects)
                    {
                        if (eachS3.Key == Folder) //see this
                            continue;

                        // For the marker key, LastPart is empty, so "Folder/" is copied to "Dest/"
                        // and the destination folder comes into existence.
                        int index = eachS3.Key.LastIndexOf('/');
                        string LastPart = eachS3.Key.Substring(index + 1);
                        string fromPath = Folder + "/" + LastPart;
                        string topath = AfterDowldLink + "/" + LastPart;


                        CopyObjectRequest copyrequest = new CopyObjectRequest();
                        copyrequest.WithSourceBucket(StorageInfo.bucket);
                        copyrequest.WithDestinationBucket(StorageInfo.bucket);
                        copyrequest.WithSourceKey(fromPath);
                        copyrequest.WithDestinationKey(topath);

                        CopyObjectResponse copyresponse = client.CopyObject(copyrequest);
                        // The same "<Error>" check as MoveFile decides whether the copy held
                        // before the source is deleted.
                        if (copyresponse != null && copyresponse.ResponseXml.IndexOf("<Error>") == -1)
                        {
                            //Delete the original File
                            if (copyonly_bool == true)
                            {
                                // In copy-only mode this skips the counter below, so the 50-item
                                // limit applies only to real moves.
                                continue;
                            }

                            DeleteObjectRequest deletetrequest = new DeleteObjectRequest();
                            deletetrequest.WithBucketName(StorageInfo.bucket).WithKey(fromPath);
                            DeleteObjectResponse deleteresponse = client.DeleteObject(deletetrequest);
                            if (deleteresponse != null && deleteresponse.ResponseXml.IndexOf("<Error>") == -1)
                            {

                            }
                            else
                            {
                                result.Reason = "Failed to delete original copy";
                                return result;
                            }
                        }
                        else
                        {
                            result.Reason = "Failed to copy";
                            return result;
                        }
                        // The check runs after the increment. The 51st moved object triggers
                        // dirTooBig, and those 51 objects stay at the destination.
                        counter++;
                        if (counter > 50)
                        {
                            result.Reason = FAILED_REASON.dirTooBig.ToString();
                            return result;
                        }
                    }
                }
                //If we are here success
                result.Success = true;

            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;
        }
        #endregion Move

        #region Plugin

        /// <summary>
        /// Tells clients which optional features this storage backend offers. Only FileMove and
        /// Success are set on the result.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "storageplugininfo", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public StoragePluginInfo GetStoragePluginInfo()
        {
            //We can set download const/allow and upload in storage
            StoragePluginInfo result = new StoragePluginInfo();

            //We can do move across files but we cannot do move folder across since it is read only folders
            result.FileMove = true;
            result.Success = true;

            return result;
        }

        #endregion Plugin


    }
}
