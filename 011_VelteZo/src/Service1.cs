/*
 * Serves a REST interface over WCF that lists, creates, renames, copies and deletes folders and
 * files in an OpenStack object-storage container through the Rackspace.CloudFiles connection
 * class. Each storage call starts from the x-glad-storeconfig header, which GetInfoFromHeader
 * turns into a StorageInfo. GetRequestObjectPath and GetRealPath then map the URL or the
 * x-glad-altpath header onto an object key, and GetOpenStackConnection returns a cached or new
 * connection. A folder is an object whose key ends in "/", and listings use "/" as delimiter, so
 * directory work is prefix listing plus copy and delete. SignupService builds the descriptor those
 * headers later carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using System.IO;
using System.Web;
using System.ServiceModel.Configuration;

using System.Diagnostics;

using userlib = VelteZo;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;

using Rackspace.CloudFiles;
using System.Security.Cryptography;




namespace VelteZo
{
    //Access specification
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service1 : IVelteZo, IStorageService2, IStorageService
    {
        /// <summary>
        /// Diagnostic endpoint that returns the full request URL together with the caller's address
        /// from GetIPAddressString.
        /// </summary>
        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            string IpAddr = GetIPAddressString();

            string AbsUrl = 
                    HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IMelbevexStorage @ " + IpAddr;
        }


        /// <summary>
        /// Reads the per-user token header; a missing header gives null. SignupService hands the
        /// value to UserMgmtLib as its x_glad_token.
        /// </summary>
        static string GetTokenFromHeader()
        {
            string Token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];


            return Token;
            
        }

        /// <summary>
        /// Reads the system token header; SignupService and GetInfoFromHeader pass it to
        /// AccessTicket.CheckSystemToken before acting for the server's own account.
        /// </summary>
        static string GetSysTokenFromHeader()
        {
            string Token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];


            return Token;

        }

        

        /// <summary>
        /// Builds a storage descriptor for a user and returns it as XML in Result.Context. The
        /// steps run in a fixed order: the system token must pass first, then the user's metadata
        /// is fetched through UserMgmtLib at the caller-supplied WcfEndPoint, and only then is
        /// Descriptor parsed into SignupInfo. That info picks one of two branches: use the caller's
        /// own account as given, or create a new container with the server's configured account.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice",
          BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
            user.Result Res = new user.Result();

            string SysToken = GetSysTokenFromHeader();

            // A failed system token check returns SERVICE_NOT_AUTHORIZED before any header besides
            // the system token is read and before any storage or user-service call.
            bool SystemTokenOk = user.AccessTicket.CheckSystemToken(SysToken);

            if (SystemTokenOk == false)
            {
                Res.Success = false;
                Res.Reason = user.FAILED_REASON.SERVICE_NOT_AUTHORIZED.ToString();
                return Res;
            }

            string Token = GetTokenFromHeader();

            // An empty or null DomainUser becomes "." before the metadata lookup.
            if (String.IsNullOrEmpty(DomainUser) == true)
                DomainUser = ".";


            string Url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int lastIndex = Url.LastIndexOf("/");
            if (lastIndex > 0)
                Url = Url.Substring(0, lastIndex + 1);


      // The user-management client is created per request at the endpoint the caller supplied and
      // carries the caller's token, not the system token.
      userlib.UserMgmtLib Lib = new UserMgmtLib(WcfEndPoint);
      Lib.x_glad_token = Token;

      user.MetaResult Metas = Lib.User_GetMeta(DomainUser, user.Common.HomeStorageServiceString, "service_storage");

            // A failed metadata lookup ends the signup with the lookup's Reason; no storage is
            // touched in that case.
            if (Metas.Success == false)
            {
                Res.Reason = Metas.Reason;
                return Res;
            }
            if (Metas.MetaList.Count > 0)
            {
            }

            string Reason = Metas.Reason;

            // SignupInfo.fromXml fills BringOwnAccount, the account fields and ServiceGuid, which
            // decide the branch below and the descriptor's Guid.
            SignupInfo SInfo = new SignupInfo();
            SInfo.fromXml(Descriptor);

            user.VelteZoDescriptor store = null;

            // Own-account branch: the caller's credentials, bucket, folder, auth URL, user name
            // and region are copied into the returned descriptor unchanged, and the same
            // descriptor is used to create the two starter folders.
            if (SInfo.BringOwnAccount)
            {


              store = new user.VelteZoDescriptor();

              store.AccessKeyId = SInfo.AccessKeyId;
              store.SecretKey = SInfo.SecretKey;
              store.Bucket = SInfo.Bucket;
              store.Folder = SInfo.Folder;
              store.AccessPoint = SInfo.AuthUrl;
              store.UserName = SInfo.UserName;
              store.StorageRegion = SInfo.StorageRegion;

              user.StorageInfo info = new user.StorageInfo();
              info.GSD = store;

              // MkdirInternal resolves these names through GetRealPath, so they land under the
              // descriptor's Folder when one is set. Their Results are not checked, and
              // MkdirInternal catches its own exceptions, so a folder that already exists or fails
              // to create does not stop the signup.
              MkdirInternal("Documents", info);
              MkdirInternal("Pictures", info);

            }
            else
            {
                // Server-account branch: a new container is created with the configured
                // credentials, and the user's root folder inside it is a separate GUID.
                store = new user.VelteZoDescriptor();

    // Both GUIDs use the "N" format, 32 hex digits without hyphens, so they contain no "/" and
    // form a single key segment or container name.
    string guid = System.Guid.NewGuid().ToString("N");
    string secretkey = Utils.GetTallanorSetting("HPCSecret");
                string container = System.Guid.NewGuid().ToString("N");
                string region = Utils.GetTallanorSetting("HPCRegion");

                // The connection here is built directly from configured settings rather than
                // through GetOpenStackConnection, so it is not placed in ConnectionCache.
                Rackspace.CloudFiles.ConnectionEx connection = new Rackspace.CloudFiles.ConnectionEx(
                    Utils.GetTallanorSetting("HPCloud_AuthUrl"),
                    region,
                    Utils.GetTallanorSetting("HPCAccessKey"),
                    Utils.GetTallanorSetting("HPCUsername"),
                    secretkey);

                connection.CreateContainer(container);

                // Sdesc is a working descriptor with the full configured credentials, used only
                // for the MkdirInternal calls below; it is never returned.
                user.VelteZoDescriptor Sdesc = new user.VelteZoDescriptor();
                Sdesc.AccessKeyId = Utils.GetTallanorSetting("HPCAccessKey");
                Sdesc.SecretKey = secretkey;
                Sdesc.Bucket = container;
                Sdesc.AccessPoint = Utils.GetTallanorSetting("HPCloud_AuthUrl");
                Sdesc.UserName = Utils.GetTallanorSetting("HPCUsername");
                Sdesc.StorageRegion = region;
                // An empty Folder makes GetRealPath leave paths unprefixed, so the GUID folder is
                // created at the container root.
                Sdesc.Folder = "";

                user.StorageInfo info = new user.StorageInfo();
                info.GSD = Sdesc;

                // Creates the user's root folder and its Documents and Pictures subfolders; for
                // guid "ab12…", the keys are "ab12…/", "ab12…/Documents/" and "ab12…/Pictures/".
                MkdirInternal(guid, info);
                MkdirInternal(guid + "/Documents", info);
                MkdirInternal(guid + "/Pictures", info);

                // The returned descriptor holds a marker in AccessKeyId and a null SecretKey
                // instead of the configured credentials. GetInfoFromHeader swaps the marker back
                // for those credentials, and only for a caller with a system token, while keeping
                // this container and region because they are non-empty.
                store.AccessKeyId = "*hpcloud";
                store.SecretKey = null;
                store.Bucket = container;
                store.StorageRegion = region ;
                store.AccessPoint = Utils.GetTallanorSetting("HPCloud_AuthUrl");

                store.Folder = guid;

            }



            // Both branches end with the OpenStack service type and the trimmed request URL as
            // Endpoint.
            store.ServiceType = (int)user.STORAGESERVICETYPE.OpenStack;
            store.Endpoint = Url;

      // A descriptor without a service GUID falls back to the OpenStackPlugin GUID.
      if (SInfo.ServiceGuid == Guid.Empty)
        SInfo.ServiceGuid = user.Common.OpenStackPlugin;

            store.Guid = SInfo.ServiceGuid.ToString();

            string ResultXml = store.toXml();

            Res.Context = ResultXml;

            Res.Success = true;

            return Res;
        }

        /// <summary>
        /// Logs the request and returns a new Result without contacting storage; Token, DomainUser
        /// and License are not read.
        /// </summary>
        [WebInvoke(UriTemplate = "cancelservice",
          BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result CancelService(string Token, string DomainUser, string License)
        {
            
            Utils.log("Cancel Service Request");

            return new user.Result();
        }

        /// <summary>
        /// Process-wide cache of connections keyed by StorageInfo.HPCloudCacheKey. It is static, so
        /// every per-call service instance and every concurrent request shares it, and each access
        /// is wrapped in lock on the dictionary itself. Entries are replaced in place; this class
        /// never removes one.
        /// </summary>
        static Dictionary<string, Rackspace.CloudFiles.ConnectionEx> ConnectionCache = new Dictionary<string, Rackspace.CloudFiles.ConnectionEx>();

        /// <summary>
        /// Returns the cached connection for the account when one exists, is non-null and reports
        /// TokenTtlHour of at least 1; otherwise it builds a new one and stores it. For example, a
        /// cached entry with TokenTtlHour 0 is replaced by a new connection on the next request.
        /// </summary>
        static Rackspace.CloudFiles.ConnectionEx GetOpenStackConnection(user.StorageInfo StorageInfo)
        {

            string CacheKey = StorageInfo.HPCloudCacheKey();

            lock (ConnectionCache)
            {
                if (ConnectionCache.ContainsKey(CacheKey) == true)
                {
                    Rackspace.CloudFiles.ConnectionEx Connection = ConnectionCache[CacheKey];
                    if (Connection != null)
                    {
                        if (Connection.TokenTtlHour >= 1)
                        {
                            return Connection;
                        }
                    }
                }
            }



            // The new connection is built outside the lock, so concurrent misses for the same key
            // may each build one, and whichever is stored last stays in the cache.
            Rackspace.CloudFiles.ConnectionEx NewConnection = GetOpenStackConnection_New(StorageInfo);
            if (NewConnection != null)
            {

                lock (ConnectionCache)
                {
                    ConnectionCache[CacheKey] = NewConnection;
                }
            }

            return NewConnection;
        }

        /// <summary>
        /// Chooses the object path for a request. A non-empty x-glad-altpath header, URL-decoded,
        /// takes precedence over the path from the URL. Exactly one leading "/" is removed, and in
        /// the header path apostrophes and backticks become "[27]" and "[2c]". For example,
        /// "%2FDocs%2Fit's.txt" gives "Docs/it[27]s.txt". The URL path only has its leading "/"
        /// removed here; GetRealPath applies the same replacements later, and running them twice
        /// changes nothing because the replacement text has neither character.
        /// </summary>
        string GetRequestObjectPath(string DefaultPath)
        {
            string AltPath = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);

            if (String.IsNullOrEmpty(AltPath) == false)
            {
                if (AltPath.StartsWith("/"))
                {
                    AltPath = AltPath.Substring(1);
                }

                AltPath = AltPath.Replace("'", "[27]");
                AltPath = AltPath.Replace("`", "[2c]");

                return AltPath;
            }

            if (DefaultPath != null && DefaultPath.StartsWith("/"))
            {
                DefaultPath = DefaultPath.Substring(1);
            }

            return DefaultPath;
        }

        /// <summary>
        /// Test endpoint that echoes the wildcard path segment and the parsed folder flag.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value, folder);
        }

        /// <summary>
        /// Diagnostic endpoint with the same output shape as HelloWorld2 but a different service
        /// label.
        /// </summary>
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {

            string IpAddr = GetIPAddressString();
            string AbsUrl =
                    HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(hpcloud stor) @ " + IpAddr;
        }



        /// <summary>
        /// Reads the remote address of the current WCF message from RemoteEndpointMessageProperty,
        /// which is the address of the peer that opened the connection.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext ClientContext = OperationContext.Current;

            MessageProperties messageProperties = ClientContext.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpointLoadBalancer = messageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            string IpAddress = endpointLoadBalancer.Address;

            return IpAddress;
        }

        /// <summary>
        /// JSON form of Dir; the listing work happens there.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Json)]
        public user.DirResult JsonDir(string path, bool folderonly)
        {
            return Dir(path, folderonly);
        }

        /// <summary>
        /// Turns a request path into a stored object key. When the account has a folder, the path
        /// is placed under it; in every case one pass replaces "//" with "/" and swaps apostrophes
        /// and backticks for their bracket tokens. Example: folder "abc" and path "/Docs/it's" give
        /// "abc//Docs/it's", then "abc/Docs/it[27]s". The "//" pass is not repeated, so "///"
        /// becomes "//".
        /// </summary>
        static string GetRealPath(string path, user.StorageInfo info)
        {
            // A null StorageInfo is accepted here and treated like one without a folder.
            if ((info == null) || (String.IsNullOrEmpty(info.folder) == true))
            {
                path = path.Replace("//", "/");

                path = path.Replace("'", "[27]");

                path = path.Replace("`", "[2c]");

                return path;
            }

            path = info.folder + "/" + path;
            path = path.Replace("//", "/");
            path = path.Replace("'", "[27]");

            path = path.Replace("`", "[2c]");


            return path;
        }

        /// <summary>
        /// Builds the StorageInfo for a request from the XML descriptor in the x-glad-storeconfig
        /// header. It returns null in two cases: the header is missing, or the descriptor names one
        /// of the server-account markers and the system token fails. Every storage endpoint turns
        /// that null into its missing-storage-information answer.
        /// </summary>
        user.StorageInfo GetInfoFromHeader()
        {
            user.StorageInfo Info = new user.StorageInfo();

            string InfoXmlString = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];


            if (InfoXmlString == null)
            {
        //Return null pointer, so the real error could be PATH MISSING
                return null;
            }

            user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
            gsd.fromXml(InfoXmlString);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if ((gsd.AccessKeyId == "*" || gsd.AccessKeyId == "*hpcloud") && !user.AccessTicket.CheckSystemToken(GetSysTokenFromHeader()))
                return null;


            // The "*" marker always overwrites key, secret and bucket with the configured values,
            // including any bucket the descriptor named.
            if (gsd.AccessKeyId == "*" )
            {
                string DefaultAccessKey = Utils.GetTallanorSetting("AccessKey");
                string DefaultSecretKey = Utils.GetTallanorSetting("Secret");
                string DefaultBucket = Utils.GetTallanorSetting("Bucket");

                gsd.AccessKeyId = DefaultAccessKey;
                gsd.SecretKey = DefaultSecretKey;
                gsd.Bucket = DefaultBucket;
            }

            // The other marker always takes the configured key, secret and user name, but it fills
            // access point, region and bucket only where the descriptor left them empty. A
            // descriptor from SignupService therefore keeps the container and region created for
            // that user.
            if (gsd.AccessKeyId == "*hpcloud")
            {
              gsd.AccessKeyId = Utils.GetTallanorSetting("HPCAccessKey");
              gsd.SecretKey = Utils.GetTallanorSetting("HPCSecret");
              gsd.UserName = Utils.GetTallanorSetting("HPCUsername");

        if (String.IsNullOrEmpty(gsd.AccessPoint))
          gsd.AccessPoint = Utils.GetTallanorSetting("HPCloud_AuthUrl");
        if (String.IsNullOrEmpty(gsd.StorageRegion))
          gsd.StorageRegion = Utils.GetTallanorSetting("HPCRegion");
        if (String.IsNullOrEmpty(gsd.Bucket))
          gsd.Bucket = Utils.GetTallanorSetting("HPCBucket");
            }

            Info.GSD = gsd;

            return Info;
        }

        /// <summary>
        /// Lists one folder level. The path goes through GetRequestObjectPath, gets a trailing "/"
        /// when non-empty, and is prefixed with the account folder by GetRealPath to form the
        /// listing Prefix; "/" as Delimiter keeps deeper keys out. The key-marker header becomes
        /// StartMarker for paging, and a positive max-keys header becomes MaxKeys.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}",
             BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.DirResult Dir(string path, bool folderonly)
        {
            path = GetRequestObjectPath(path);

            // A second leading "/" is removed here, after GetRequestObjectPath removed the first;
            // "//Docs" ends as "Docs".
            if (path != null && path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            user.DirResult Res = new user.DirResult();

            string Marker = WebOperationContext.Current.IncomingRequest.Headers["key-marker"];

            string MaxKeysString = WebOperationContext.Current.IncomingRequest.Headers["max-keys"];

            int MaxKeysInt = 0;

             // A missing or non-numeric max-keys header leaves MaxKeysInt at 0, and the MaxKeys
             // parameter is then left out.
             Int32.TryParse(MaxKeysString, out MaxKeysInt);
           
            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                Res.Success = false;
                Res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return Res;
            }


            Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);

            Dictionary<Rackspace.CloudFiles.GetListParameters, string> parameters = new Dictionary<Rackspace.CloudFiles.GetListParameters, string>() ;

                parameters.Add(Rackspace.CloudFiles.GetListParameters.Delimiter, "/");

            if (String.IsNullOrEmpty(Marker) == false)
            {
                parameters.Add(Rackspace.CloudFiles.GetListParameters.StartMarker, Marker);

            }

            if (MaxKeysInt > 0)
            {
                parameters.Add(Rackspace.CloudFiles.GetListParameters.MaxKeys, "" + MaxKeysInt);
            }


            // "Docs" becomes "Docs/", so the listing returns the folder's children rather than
            // every key starting with "Docs". An empty path lists the account root, which is
            // "abc/" with folder "abc" or the container root without one.
            if (String.IsNullOrEmpty(path) == false)
            {
              path += "/";
            }

            parameters.Add(Rackspace.CloudFiles.GetListParameters.Prefix, GetRealPath(path, info));

            try
            {
                Rackspace.CloudFiles.OpenStackDirResult dirlist = connection.GetContainerItemListXml(info.bucket, parameters);

                // A listing that comes back with no file list reports CONNECT_TO_BUCKET_FAILED
                // rather than an empty folder.
                if (dirlist.files == null)
                {
                    Res.Success = false;
                    Res.Reason = user.FAILED_REASON.CONNECT_TO_BUCKET_FAILED.ToString("f");
                }
                else
                {
                    Res.Success = true;
                    Res.Contents = dirlist.files ;

                    foreach (user.FileNode fileNode in Res.Contents)
                    {
                    
                    // Files listed with size 0 get a separate object-information request, and its
                    // ContentLength replaces the size. Any failure in that lookup or in parsing
                    // leaves the size at 0 and does not fail the listing.
                    if (!fileNode.IsFolder && fileNode.Size == 0)
                        {
                      try
                      {
                        // Node keys are relative to the listing prefix, so the full key is prefix
                        // plus key: "abc/Docs/" and "a.txt" give "abc/Docs/a.txt".
                        string GetFilePath = parameters[Rackspace.CloudFiles.GetListParameters.Prefix] + fileNode.Key;
                        Rackspace.CloudFiles.Domain.StorageItemInformation ObjectInfo = connection.GetStorageItemInformation(info.bucket, GetFilePath);
                        if (ObjectInfo != null)
                          fileNode.Size = Int64.Parse(ObjectInfo.ContentLength);
                      }
                      catch (Exception) { }
                        }

                  try
                  {
                    // The bracket tokens are turned back into apostrophes and backticks only after
                    // the size lookup, which needs the stored form of the key.
                    fileNode.Key = fileNode.Key.Replace("[27]", "'");
                    fileNode.Key = fileNode.Key.Replace("[2c]", "`");
                  }
                  catch (Exception) { }

                    }
                }

            }
            catch (Exception e)
            {
                // On an exception, Reason holds the message and Path is not set.
                Res.Reason = e.Message;
                return Res;
            }

          // Path reports the request path with its added trailing "/", not the account-prefixed
          // key.
          Res.Path = path;

            return Res;
        }







        /// <summary>
        /// Builds a connection from the access point, region, key, user name and secret of the
        /// StorageInfo; GetOpenStackConnection is the caller that caches it.
        /// </summary>
        static Rackspace.CloudFiles.ConnectionEx GetOpenStackConnection_New(user.StorageInfo StorageInfo)
        {

            Rackspace.CloudFiles.ConnectionEx connection = new Rackspace.CloudFiles.ConnectionEx(
                    StorageInfo.accesspoint,
                    StorageInfo.storageregion,
                    StorageInfo.accesskey,
                    StorageInfo.storageusername,
                    StorageInfo.secretkey);

            return connection;
        }


        /// <summary>
        /// Creates one folder from a request path. GetRequestObjectPath applies the x-glad-altpath
        /// header, and the remaining work is shared with SignupService through MkdirInternal.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}",
            BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MkDir(string path)
        {
            path = GetRequestObjectPath(path);

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                user.Result res0 = new user.Result();
                res0.Success = false;
                res0.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return res0;
            }

            return MkdirInternal(path, info);
        }

        /// <summary>
        /// Creates a folder marker object unless the folder already exists. The existence test
        /// lists with Prefix "path/"; any child entry, or containSelf on the listing, gives
        /// OBJECT_ALREADY_EXIST. Example: folder "abc" and path "Docs" check prefix "abc/Docs/" and
        /// then write the object "abc/Docs/".
        /// </summary>
        public static user.Result MkdirInternal(string path, user.StorageInfo StorageInfo)
        {

            user.Result res = new user.Result();
            try
            {

                // An empty path counts as success without any storage call.
                if (String.IsNullOrEmpty(path) == true)
                {
                    res.Success = true;
                    return res;
                }

                string TmpPath = path;
               

                // The trailing "/" makes the existence check match only keys inside this folder,
                // not siblings such as "Docs2".
                if (TmpPath.EndsWith("/") == false)
                {
                    TmpPath = TmpPath + "/";
                }

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(StorageInfo);

                Dictionary<Rackspace.CloudFiles.GetListParameters, string> parameters = new Dictionary<GetListParameters, string>();
                parameters.Add(Rackspace.CloudFiles.GetListParameters.Delimiter, "/");

                parameters.Add(Rackspace.CloudFiles.GetListParameters.Prefix, GetRealPath(TmpPath, StorageInfo));

                Rackspace.CloudFiles.OpenStackDirResult first = connection.GetContainerItemListXml(StorageInfo.bucket, parameters);
                if ((first.files != null) && (first.files.Count != 0))
                {
                    res.Success = false;
                    res.Reason = user.FAILED_REASON.OBJECT_ALREADY_EXIST.ToString("f");
                    return res;
                }

                if ((first != null) && (first.containSelf == true))
                {
                    res.Success = false;
                    res.Reason = user.FAILED_REASON.OBJECT_ALREADY_EXIST.ToString("f");
                    return res;
                }

                // The marker object is written with a null stream at the folder key plus "/".
                connection.PutStorageItem(StorageInfo.bucket, (Stream)null, GetRealPath(path, StorageInfo) + "/");

                res.Success = true;
            }
            catch (Exception e)
            {
                // On an exception, Reason holds the message and Success is not set to true.
                res.Reason = e.Message;
            }

            return res;
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonMkDir(string path)
        {
            return MkDir(path);
        }

        /// <summary>
        /// Removes a folder that has no subfolders. It lists the folder's first page, refuses with
        /// RMDIR_NOT_EMPTY if any entry is a folder, deletes every listed file, and deletes the
        /// folder's own marker object last.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}",
           BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result RmDir(string path)
        {
            path = GetRequestObjectPath(path);

            user.Result res = new user.Result();

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                res.Success = false;
                res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return res;
            }

            try
            {

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);

                // Only one listing page is read, capped at LargeMaximum, which is 100 entries, and
                // only the files on that page are deleted.
                int LargeMaximum = 100;


                Dictionary<Rackspace.CloudFiles.GetListParameters, string> parameters = new Dictionary<GetListParameters, string>();
                parameters.Add(Rackspace.CloudFiles.GetListParameters.MaxKeys, "" + LargeMaximum);

                parameters.Add(Rackspace.CloudFiles.GetListParameters.Delimiter, "/");

                // The trailing "/" limits the listing to direct children, because the delimiter
                // groups deeper keys into folder entries.
                parameters.Add(Rackspace.CloudFiles.GetListParameters.Prefix, GetRealPath(path  , info) + "/");

          

                Rackspace.CloudFiles.OpenStackDirResult first = connection.GetContainerItemListXml(info.bucket, parameters);

                bool folderFiles = false;

                if (first.files != null)
                {
                    foreach (user.FileNode fileNode in first.files)
                    {
                      if (fileNode.IsFolder)
                        {
                            folderFiles = true;
                            break;
                        }
                    }
                }


                // This check runs before any delete, so a folder with subfolders is left
                // completely unchanged.
                if (folderFiles == true)
                {
                    res.Success = false;
                                        res.Reason = user.FAILED_REASON.RMDIR_NOT_EMPTY.ToString("f");
                                        return res;
                }

                foreach (user.FileNode fileNode in first.files)
                {
                    if (fileNode.IsFolder == false)
                    {
                      // Files are deleted by RawKey, not by the relative Key that other listings
                      // join to a prefix.
                      connection.DeleteStorageItem(info.bucket, fileNode.RawKey);
                    }
                }

                
                // The folder's own marker goes last, after its files.
                connection.DeleteStorageItem(info.bucket, GetRealPath(path, info) + "/");
                res.Success = true;
            }
            catch (Exception e)
            {
                res.Reason = e.Message;
            }

            return res;
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}",
          BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonRmDir(string path)
        {
            return RmDir(path);
        }

        /// <summary>
        /// Deletes one object. When the object is a segmented large-file manifest whose
        /// X-Object-Manifest header points into the same bucket at a prefix containing
        /// "/largefile/", every segment under that prefix is deleted first. The manifest object is
        /// then deleted in both cases.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}",
        BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result DeleteFile(string path)
        {
            user.Result res = new user.Result();
            path = GetRequestObjectPath(path);


            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                res.Success = false;
                res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return res;
            }
            try
            {

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);

                string RealPath = GetRealPath(path, info);

                // If this lookup throws, for example because the object does not exist, nothing is
                // deleted and Reason holds the exception message.
                Rackspace.CloudFiles.Domain.StorageItemInformation ObjectInfo = connection.GetStorageItemInformation(info.bucket, RealPath);

                if (ObjectInfo.headers != null)
                {
                    if (ObjectInfo.headers["X-Object-Manifest"] != null)
                    {
                        string controlContent = ObjectInfo.headers["X-Object-Manifest"];
                        if (String.IsNullOrEmpty(controlContent) == false)
                        {
                            // The header value is split at its first "/" into container and
                            // prefix. Both sides must be non-empty: "cont/abc/largefile/x/" gives
                            // "cont" and "abc/largefile/x/", while "cont/" fails the index test.
                            int index = controlContent.IndexOf('/');
                            if (index > 0 && index < controlContent.Length - 1)
                            {
                                string firstPart = controlContent.Substring(0, index);
                                string secondPart = controlContent.Substring(index + 1);

                                // Segments in another container, or under a prefix without
                                // "/largefile/", are left in place; only the manifest is deleted.
                                if ((firstPart == info.bucket) && (secondPart.Contains("/largefile/")))
                                {
                                    Dictionary<Rackspace.CloudFiles.GetListParameters, string> parameters = new Dictionary<GetListParameters, string>();
                                    parameters.Add(Rackspace.CloudFiles.GetListParameters.Delimiter, "/");
                                    parameters.Add(Rackspace.CloudFiles.GetListParameters.Prefix, secondPart);

                                    Boolean NeedMoreLoop = false;

                                    // Segment listings are paged: while a listing returns a
                                    // marker, that marker becomes StartMarker for the next
                                    // request. Each segment key is the prefix plus the listed key,
                                    // and a failed segment delete is skipped without stopping the
                                    // loop.
                                    do
                                    {
                                        Rackspace.CloudFiles.OpenStackDirResult dirlist = connection.GetContainerItemListXml(info.bucket, parameters);
                                        if (dirlist.files != null)
                                        {
                                            foreach (user.FileNode fileNode in dirlist.files)
                                            {
                                                try
                                                {

                                                    if (fileNode.IsFolder == false)
                                                    {
                                                        string DeletePath = secondPart + fileNode.Key;

                                                        connection.DeleteStorageItem(info.bucket, DeletePath);
                                                    }
                                                }
                                                catch (Exception) { }
                                            }
                                        }


                                        NeedMoreLoop = !String.IsNullOrEmpty(dirlist.marker);
                                        parameters[Rackspace.CloudFiles.GetListParameters.StartMarker] = dirlist.marker;
                                    } while (NeedMoreLoop == true);
                                }

                            }

                        }

                    }
                }


                // The object itself is deleted after its segments, so a failure in the segment
                // loop never leaves a manifest pointing at a half-removed prefix without the
                // manifest also being attempted.
                connection.DeleteStorageItem(info.bucket, RealPath);

                res.Success = true;
            }
            catch (Exception e)
            {
                res.Reason = e.Message;
            }


            return res;
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}",
        BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonDeleteFile(string path)
        {
            return DeleteFile(path);
        }


        /// <summary>
        /// Copies a file to the name in the x-glad-newname header and then deletes the source,
        /// unless x-glad-copyonly is "true" in any letter case. Both names are resolved under the
        /// account folder. Example: folder "abc", file "Docs/a.txt" and header "Pictures%2Fb.txt"
        /// copy "abc/Docs/a.txt" to "abc/Pictures/b.txt" and remove the first.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefile/{*File}",
      BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MoveFile(string File)
        {
            user.Result res = new user.Result();

            string NewName = HttpContext.Current.Request.Headers["x-glad-newname"];
            string CopyOnlyString = HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool CopyOnlyFlag = false;
            if ((CopyOnlyString != null) && (String.IsNullOrEmpty(CopyOnlyString) == false))
            {
                if (String.Compare(CopyOnlyString, "true", true) == 0)
                {
                    CopyOnlyFlag = true;
                }
            }

            // A missing new name returns before the storage header is read.
            if (String.IsNullOrEmpty(NewName) == true)
            {
                res.Reason = "Parameter missing";
                return res;
            }


            File = GetRequestObjectPath(File);

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                res.Success = false;
                res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return res;
            }
            File = GetRealPath(File, info);

            // Only the new name is URL-decoded here; the source already went through
            // GetRequestObjectPath.
            NewName = HttpUtility.UrlDecode(NewName);

            NewName = GetRealPath(NewName, info);

            try
            {

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);
                // The delete runs only after the copy returns; if the copy throws, the source
                // stays and Reason holds the message.
                connection.CopyStorageItem(info.bucket, File, NewName);

                if (CopyOnlyFlag == false)
                {
                    connection.DeleteStorageItem(info.bucket, File);
                }

                res.Success = true;
            }
            catch (Exception e)
            {
                res.Reason = e.Message;
            }

            return res;
        }


        /// <summary>
        /// Moves or copies the direct files of one folder into the folder named by x-glad-newname.
        /// Subfolders and their contents are skipped, and only one listing page is read. Each file
        /// is copied to the new folder under the same key and then deleted unless x-glad-copyonly
        /// is "true".
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefolderfiles/{*Folder}",
      BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MoveFolderFiles(string Folder)
        {
            user.Result res = new user.Result();

            string NewName = HttpContext.Current.Request.Headers["x-glad-newname"];
            string CopyOnlyString = HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool CopyOnlyFlag = false;
            if ((CopyOnlyString != null) && (String.IsNullOrEmpty(CopyOnlyString) == false))
            {
                if (String.Compare(CopyOnlyString, "true", true) == 0)
                {
                    CopyOnlyFlag = true;
                }
            }

            if (String.IsNullOrEmpty(NewName) == true)
            {
                res.Reason = "Parameter missing";
                return res;
            }

            Folder = GetRequestObjectPath(Folder);

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                res.Success = false;
                res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return res;
            }

            Folder = GetRealPath(Folder, info);

            NewName = HttpUtility.UrlDecode(NewName);

            NewName = GetRealPath(NewName, info);

            NewName = NewName.Replace("'", "[27]");
            NewName = NewName.Replace("`", "[2c]");

            try
            {

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);


                int fileLimit = 0;
                Dictionary<Rackspace.CloudFiles.GetListParameters, string> parameters = new Dictionary<GetListParameters, string>();
                parameters.Add(Rackspace.CloudFiles.GetListParameters.Delimiter, "/");
                // Listed keys are relative to this prefix, which is why they are joined back to
                // Folder and NewName below.
                parameters.Add(Rackspace.CloudFiles.GetListParameters.Prefix, Folder + "/");
                Rackspace.CloudFiles.OpenStackDirResult dirlist = connection.GetContainerItemListXml(info.bucket, parameters);

                foreach (user.FileNode fileNode in dirlist.files)
                {
                    if (fileNode.IsFolder == true)
                    {
                        continue;
                    }
                    // Example: folder "abc/Docs", new name "abc/Old" and key "a.txt" copy
                    // "abc/Docs/a.txt" to "abc/Old/a.txt".
                    string oldName = Folder + "/" + fileNode.Key;

                    string newFullName = NewName + "/" + fileNode.Key;

                    connection.CopyStorageItem(info.bucket, oldName, newFullName);

                    if (CopyOnlyFlag == false)
                    {
                        connection.DeleteStorageItem(info.bucket, oldName);
                    }
                    // The limit is checked after each file is processed. The 51st file is still
                    // moved, and then the method returns MOVE_FOLDER_FAILED_TOO_MANY with the
                    // earlier moves kept.
                    fileLimit ++;

                    if (fileLimit > 50)
                    {
                        res.Reason = user.FAILED_REASON.MOVE_FOLDER_FAILED_TOO_MANY.ToString();
                        return res;
                    }
                }


                res.Success = true;
            }
            catch (Exception e)
            {
                res.Reason = e.Message;
            }

            return res;
        }

        /// <summary>
        /// Reports plugin capabilities; FileMove is always advertised as supported.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "storageplugininfo",
        BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public user.StoragePluginInfo GetStoragePluginInfo()
        {
            user.StoragePluginInfo Res = new user.StoragePluginInfo();

            Res.FileMove = true;
            Res.Success = true;

            return Res;
        }

        /// <summary>
        /// JSON form of Rename; the rename logic is in Rename.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}",
          BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonRename(string path, string name)
        {
            return Rename(path, name);
        }

        /// <summary>
        /// Renames a file, or an empty folder, within its parent folder. The new name comes from
        /// the query, or from x-glad-newname when that header is present. The steps are: decide
        /// whether the path is a folder, refuse a non-empty folder, refuse an existing destination,
        /// copy, confirm the copy by listing, and only then delete the source.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}",
          BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result Rename(string path, string name)
        {

            user.Result res = new user.Result();

            // The header value is URL-decoded and replaces the query name entirely.
            string AltName = HttpContext.Current.Request.Headers["x-glad-newname"];
            if (String.IsNullOrEmpty(AltName) == false)
            {
                name = HttpUtility.UrlDecode(AltName);
            }

            path = GetRequestObjectPath(path);

            // The name gets the same replacements GetRealPath applies to paths, because it is
            // later joined directly to an already resolved key.
            name = name.Replace("//", "/");

            name = name.Replace("'", "[27]");

            name = name.Replace("`", "[2c]");

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                res.Success = false;
                res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return res;
            }

            path = GetRealPath(path, info);


            string destPath = path;

            try
            {

                // Splits the resolved path into parent and last segment. "abc/Docs/old.txt" with
                // name "new.txt" gives destName "abc/Docs/new.txt" and destPath "old.txt". With no
                // "/" after the first character, destName is the bare name and destPath stays the
                // whole path.
                int lastIndex = path.LastIndexOf('/');

                string destName = name;

                if (lastIndex > 0)
                {
                    destName = path.Substring(0, lastIndex + 1) + name;
                    destPath = path.Substring(lastIndex + 1);
                }

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);

                // pathIstody becomes true when listing with the path itself as prefix shows a
                // folder entry whose key equals the last segment.
                bool pathIstody = false;

                
                Dictionary<Rackspace.CloudFiles.GetListParameters, string> parameters = new Dictionary<GetListParameters, string>();
                parameters.Add(Rackspace.CloudFiles.GetListParameters.Delimiter, "/");
                parameters.Add(Rackspace.CloudFiles.GetListParameters.Prefix, path);

                Rackspace.CloudFiles.OpenStackDirResult dirlist = connection.GetContainerItemListXml(info.bucket, parameters);

                foreach (user.FileNode fileNode in dirlist.files)
                {
                    if ((fileNode.IsFolder == true) && (destPath == fileNode.Key))
                    {
                        pathIstody = true;
                        break;
                    }
                }


                // A folder is renamed only when it has no entries; only its marker object is
                // copied, so a folder with entries would lose them. It gets
                // RENAME_FOLDER_FAILED_NOT_EMPTY instead.
                if (pathIstody == true)
                {
                    string GetFilePath = path;
                    if (!GetFilePath.EndsWith("/"))
                        GetFilePath = GetFilePath + "/";
                    parameters[Rackspace.CloudFiles.GetListParameters.Prefix] = GetFilePath;

                    parameters[Rackspace.CloudFiles.GetListParameters.Delimiter] = "/";

                    dirlist = connection.GetContainerItemListXml(info.bucket, parameters);

                    bool rightEmpty = true;

                    if ((dirlist.files != null) && (dirlist.files.Count > 0))
                    {
                        rightEmpty = false;
                    }


                    if (rightEmpty == false)
                    {
                        res.Success = false;
                        res.Reason = user.FAILED_REASON.RENAME_FOLDER_FAILED_NOT_EMPTY.ToString();
                        return res;
                    }
                }


                parameters[Rackspace.CloudFiles.GetListParameters.Delimiter] = "/";

                // The destination check lists "destName/" for a folder and destName for a file.
                if (pathIstody == true)
                {
                    string GetFilePath = destName;
                    if (!GetFilePath.EndsWith("/"))
                    {
                        GetFilePath = GetFilePath + "/";
                        parameters[Rackspace.CloudFiles.GetListParameters.Prefix] = GetFilePath;
                    }
                }
                else
                {
                    parameters[Rackspace.CloudFiles.GetListParameters.Prefix] = destName;
                }


                // Any entry under that prefix gives OBJECT_ALREADY_EXIST. For a file this is a
                // prefix match, so a key that merely starts with the new name also blocks the
                // rename.
                dirlist = connection.GetContainerItemListXml(info.bucket, parameters);

                if ((dirlist.files != null) && (dirlist.files.Count > 0))
                {
                    res.Success = false;
                    res.Reason = user.FAILED_REASON.OBJECT_ALREADY_EXIST.ToString("f");
                    return res;
                }

                if ((pathIstody == true) && ((dirlist != null) && (dirlist.containSelf == true)))
                {
                    res.Success = false;
                    res.Reason = user.FAILED_REASON.OBJECT_ALREADY_EXIST.ToString("f");
                    return res;
                }

                // Folders are copied as their marker key with the trailing "/".
                if (pathIstody == true)
                {
                  connection.CopyStorageItem(info.bucket, path + "/", destName + "/");
                }
                else
                {
                  connection.CopyStorageItem(info.bucket, path, (destName));
                }

                // The same listing is repeated after the copy. A folder needs containSelf and a
                // file needs at least one entry, otherwise the result is "rename copy failed" and
                // the source is kept.
                dirlist = connection.GetContainerItemListXml(info.bucket, parameters);
                if (pathIstody == true)
                {
                    if (dirlist.containSelf == true)
                    {
                        
                    }
                    else
                    {
                        res.Success = false;
                        res.Reason = "rename copy failed";
                        return res;
                    }
                }
                else
                {
                    if ((dirlist.files == null) || (dirlist.files.Count == 0))
                    {
                        res.Success = false;
                        res.Reason = "rename copy failed";
                        return res;
                    }
                }



                // The source is deleted only after the copy is confirmed, so a failure at any
                // earlier step leaves the original in place.
                if (pathIstody == true)
                {
                    connection.DeleteStorageItem(info.bucket, path + "/");
                }
                else
                {
                    connection.DeleteStorageItem(info.bucket, path);
                }

                res.Success = true;
            }
            catch (Exception e)
            {
                res.Reason = e.Message;
            }

            return res;
        }

        /// <summary>
        /// XML form of the download-session request; both forms share CreateDownloadSessionCommon.
        /// </summary>
        [WebGet(UriTemplate = "session/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public user.DownloadResult CreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }

        [WebGet(UriTemplate = "jsonsession/{*path}",
          BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }

        /// <summary>
        /// Prepares a download. It refuses the "html4browser" agent, strips leading slashes,
        /// resolves the storage account, and returns the DownloadResult that the connection's
        /// GetStorageItemNoSubmit builds for the resolved key.
        /// </summary>
        user.DownloadResult CreateDownloadSessionCommon(string path)
        {

            // The agent is read from the x-glad-useragent header, whereas uploads take it from the
            // u query parameter.
            string UserAgent = WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];

            Trace.WriteLine("[HP]Creating download session");
            if ((UserAgent != null) && (UserAgent == "html4browser"))
            {
                user.DownloadResult downres = new user.DownloadResult();
                downres.Success = false;
                downres.Reason = user.FAILED_REASON.BROWSER_DECLINE.ToString("f");
                return downres;
            }

            path = GetRequestObjectPath(path);


            // GetRequestObjectPath removes one leading "/"; this removes a second.
            if (path != null && path.StartsWith("/"))
            {
                path = path.Substring(1);
            }

            Trace.WriteLine("[HP]Creating download session:" + path);

            user.StorageInfo info = GetInfoFromHeader();

            user.DownloadResult Res = new user.DownloadResult();

            // A missing or rejected storage header answers with Forbidden inside the result body;
            // the HTTP response status is not changed here.
            if (info == null)
            {
                Res.Success = false;
                Res.StatusCode = HttpStatusCode.Forbidden;
                return Res;
            }


            Trace.WriteLine("[HP]Creating download session:Get info");

            try
            {

                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);
                Trace.WriteLine("[HP]Creating download session:Get connection");
                // Res is replaced by the result from the connection, so nothing set on the earlier
                // object carries over.
                Res = connection.GetStorageItemNoSubmit(info.bucket, GetRealPath(path, info));

                Trace.WriteLine("[HP]Creating download session: get storage item");

            }
            catch (Exception e)
            {
                // On failure, the exception message goes into StatusDescription and Reason, with
                // BadRequest as StatusCode.
                Res.StatusCode = HttpStatusCode.BadRequest;
                Res.StatusDescription = e.Message;

                Res.Success = false;
                Res.Reason = e.Message;
                Trace.WriteLine("[HP]Creating download session:exeception:" + e.Message);
            }

            return Res;
        }

        
        /// <summary>
        /// Returns no file content and sets only the HTTP status: Unauthorized with
        /// MISSING_STORAGE_INFORMATION when the storage header is missing or rejected, and OK
        /// otherwise. The path argument is not read.
        /// </summary>
        [WebGet(UriTemplate = "file/{*path}",
           BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {

            user.Result Res = new user.Result();

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return null;
            }
            try
            {
                TimeSpan SpanTime = new TimeSpan(0, 30, 0); // Span of 30 minutes
                DateTime OpenExpireDate = DateTime.Now.Add(SpanTime);

                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

            }
            catch (Exception e)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }

            return null; 
        }
        
        /// <summary>
        /// JSON form of the upload-session request; it runs UploadFile unchanged.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", 
          BodyStyle = WebMessageBodyStyle.Bare,  RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public user.UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// XML form of the upload-session request; it runs UploadFile unchanged.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}",
         BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public user.UploadResult CreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }


        /// <summary>
        /// Prepares an upload and tells the client its next step. It refuses the "html4browser"
        /// agent given in the u query parameter, resolves path and account, and returns the
        /// UploadResult from the connection's PutStorageItemNoSubmit for the resolved key.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}",
       BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public user.UploadResult UploadFile(string path, string useragent)
        {

            user.UploadResult Res = new user.UploadResult();
            
            Res.IsHomeDirectory = true;

            if ((useragent != null) && (useragent == "html4browser"))
            {
               

                Res.Success = false;
                Res.Reason = user.FAILED_REASON.BROWSER_DECLINE.ToString("f");
                return Res;
            }

            path = GetRequestObjectPath(path);

            user.StorageInfo info = GetInfoFromHeader();

            // A missing or rejected storage header sets only the Status text to "Forbidden"; the
            // HTTP status and Success are left unchanged.
            if (info == null)
            {
                Res.Status = HttpStatusCode.Forbidden.ToString();
                return Res;
            }

            try
            {

                // OK is set before the connection call and replaced by BadRequest if anything
                // below throws.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                
                string UploadCap = HttpContext.Current.Request.Headers["x-glad-uploadcap"];
                Rackspace.CloudFiles.ConnectionEx connection = GetOpenStackConnection(info);
                Res = connection.PutStorageItemNoSubmit(info.bucket, GetRealPath(path, info));



                // IsHomeDirectory is set again because Res was replaced by the connection's
                // result.
                Res.IsHomeDirectory = true;
                Res.Status = "continue";
                Res.Success = true;

                // A client whose x-glad-uploadcap header contains "swiftmultipart" anywhere,
                // case-sensitively, is sent to multipart upload; every other client gets
                // "buildrequest".
                if ((String.IsNullOrEmpty(UploadCap) == false) && (UploadCap.IndexOf("swiftmultipart") != -1))
                {
                    Res.NextStep = "swiftmultipart";
                }
                else
                {
                    Res.NextStep = "buildrequest";
                }

            }
            catch (Exception e)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;

                // On failure, NextStep carries the exception message in place of a step name.
                Res.Status = "fail";
                Res.NextStep = e.Message;

                Trace.WriteLine("[HP]Creating upload session:exception:" + e.Message);

            }

            return Res;
        }

        /// <summary>
        /// Answers file-existence queries without contacting storage.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}",
            BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public user.BasicFileInfo GetBasicFileInfo(string path)
        {

            user.BasicFileInfo Res = new user.BasicFileInfo();

            path = GetRequestObjectPath(path);

            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                Res.Success = false;
                Res.Reason = user.FAILED_REASON.MISSING_STORAGE_INFORMATION.ToString("f");
                return Res;
            }

            // Once the storage header yields a StorageInfo, Success and FileExist are set to true
            // for any path; the path itself is not looked up.
            try
            {
                Res.Success = true;
                Res.FileExist = true;

            }
            catch (Exception)
            {
                Res.Success = true;
                Res.FileExist = false;
            }
            return Res;
        }
    }
}
