/*
 * Exposes a WCF REST storage service that maps folder and file operations onto an S3-compatible
 * bucket through the S3Clone client. Most endpoints follow the same path. GetRequestObjectPath
 * picks the object path from an alternate header or the URI, and GetInfoFromHeader rebuilds
 * credentials from an XML descriptor header. GetS3CloneClient then builds a client from that
 * descriptor's access point, and GetRealPath prefixes the descriptor's folder before the key
 * reaches the bucket. Folders are emulated as keys ending in '/', listed with a '/' delimiter.
 * SignupService produces the descriptor XML that later calls send back in the storeconfig header,
 * and the Json* endpoints forward to their XML counterparts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.IO;
using System.Net;
using System.Web.UI;
using System.Web;
using System.Security.Cryptography;
using System.Diagnostics;

using S3Clone.S3;
using S3Clone.S3.Model;
using S3Clone;

using user;

namespace VelteZo
{
    /// <summary>
    /// A new instance is created for each call and the class keeps no fields, so concurrent calls
    /// share nothing but static helpers. HttpContext.Current, used throughout, is only available
    /// when the hosting configuration turns ASP.NET compatibility on; this attribute permits that
    /// mode.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service1 : IVelteZo, IStorageService
    {
        #region IVelteZo Members
       /// <summary>
       /// Diagnostic endpoint that echoes the request URL and the caller's remote address.
       /// </summary>
       [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            string ipAddress = GetIPAddressString();
            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IGladientStorage @ " + ipAddress;
        }

        /// <summary>
        /// Reads the per-user token header. The header indexer yields null when the header is
        /// absent, and that null is passed on unchanged to UserMgmtLib.
        /// </summary>
        private static string GetTokenFromHeader()
        {
            String token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
            return token;
        }

        /// <summary>
        /// Reads the system token header. It is checked with AccessTicket.CheckSystemToken both
        /// here in SignupService and in GetInfoFromHeader for descriptors that carry the "*"
        /// marker.
        /// </summary>
        private static string GetSysTokenFromHeader()
        {
            String token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
            return token;
        }

        /// <summary>
        /// Provisions storage for a user and returns the descriptor XML in Result.Context. The
        /// order is: system token check, user meta lookup against the caller-supplied WcfEndPoint,
        /// parsing of the SignupInfo, folder creation, and finally building the descriptor. Each
        /// early return happens before the steps that follow it, so a failed token or meta lookup
        /// creates nothing in storage.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
            Result metaResult = new Result();

            String sysToken = GetSysTokenFromHeader();

            if (!user.AccessTicket.CheckSystemToken(sysToken))
            {
                metaResult.Success = false;
                metaResult.Reason = FAILED_REASON.INVALID_SYSTOKEN.ToString();
                return metaResult;
            }
  
            String Token = GetTokenFromHeader();

            // An empty or null DomainUser is replaced with "." before the meta lookup, so the
            // lookup always receives a non-empty user.
            if (string.IsNullOrEmpty(DomainUser))
            {
                DomainUser = ".";
            }

            string RootEndpoint = HttpContext.Current.Request.Url.AbsoluteUri;
            int Lastone = RootEndpoint.LastIndexOf("/");
            if(Lastone > 0)
            {
                RootEndpoint = RootEndpoint.Substring(0, Lastone + 1);
            }

            UserMgmtLib libRaw = new UserMgmtLib(WcfEndPoint);
            libRaw.x_glad_token = Token;
            // A failed meta lookup copies its reason into the result and returns before any
            // descriptor is parsed or any folder is made.
            MetaResult tmpResult = libRaw.User_GetMeta(DomainUser, Common.HomeStorageServiceString, "service_storage");

            if (!tmpResult.Success)
            {
                metaResult.Reason = tmpResult.Reason;
                return metaResult;
            }

            SignupInfo info = new SignupInfo();
            // Descriptor here is XML written by the signup client, not a VelteZoDescriptor; its
            // fields decide which branch runs below.
            info.fromXml(Descriptor);

            VelteZoDescriptor desc = null;

            // Bring-your-own-account branch: the caller's own keys, bucket, folder and URL go
            // straight into the returned descriptor. Documents and Pictures are created under the
            // caller's folder through GetRealPath. MkdirInternal results are not checked, so a
            // folder that already exists does not stop the signup.
            if (info.BringOwnAccount)
            {
                desc = new VelteZoDescriptor();
                desc.AccessKeyId = info.AccessKeyId;
                desc.SecretKey = info.SecretKey;
                desc.Bucket = info.Bucket;
                desc.Folder = info.Folder;
                desc.AccessPoint = info.AuthUrl;

                StorageInfo sInfo = new StorageInfo();
                sInfo.GSD = desc;

                MkdirInternal("Documents", sInfo);
                MkdirInternal("Pictures", sInfo);
            }
            else
            {
                // Shared-account branch: a new GUID names the user's folder inside the server's
                // own bucket. The folders are created with server credentials read from settings,
                // and desc1 has no Folder, so the GUID is written into the keys directly; for
                // example "<guid>/Documents/".
                desc = new VelteZoDescriptor();
                String useInferredFolder = Guid.NewGuid().ToString();

                String AccessKeyId = Utils.GetTallanorSetting("AccessKey");
                String SecretKey = Utils.GetTallanorSetting("Secret");
                String Bucket = Utils.GetTallanorSetting("Bucket");

                VelteZoDescriptor desc1 = new VelteZoDescriptor();
                desc1.AccessKeyId = AccessKeyId;
                desc1.SecretKey = SecretKey;
                desc1.Bucket = Bucket;
                desc1.AccessPoint = Utils.GetTallanorSetting("AccessPoint");

                StorageInfo sInfo = new StorageInfo();
                sInfo.GSD = desc1;

                MkdirInternal(useInferredFolder, sInfo);
                MkdirInternal(useInferredFolder + "/Documents", sInfo);
                MkdirInternal(useInferredFolder + "/Pictures", sInfo);
                
                // The returned descriptor carries only the "*" marker and the GUID folder, with no
                // secret. GetInfoFromHeader swaps the server credentials back in on later calls,
                // and only when a valid system token is also sent.
                desc.AccessKeyId = "*";
                desc.SecretKey = null;
                desc.Bucket = null;
                desc.Folder = useInferredFolder;

            }
            // Both branches get the same fixed service type, the trimmed root endpoint and a
            // service GUID. An empty ServiceGuid in the signup XML falls back to
            // Common.S3ClonePlugin.
            desc.ServiceType = 9;
            desc.Endpoint = RootEndpoint;
            if (info.ServiceGuid == Guid.Empty) info.ServiceGuid = Common.S3ClonePlugin;

            desc.Guid = info.ServiceGuid.ToString();


            // The serialized descriptor is what later requests send back in the x-glad-storeconfig
            // header.
            String toXml = desc.toXml();

            metaResult.Context = toXml;
            metaResult.Success = true;

            return metaResult;
        }

        /// <summary>
        /// Logs the request and returns a new Result without touching storage or the user record.
        /// </summary>
        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result CancelService(string Token, string DomainUser, string License)
        {
            Utils.log("Cancel Service Request");

            Result metaResult = new Result();

            return metaResult;
        }

        #endregion

        /// <summary>
        /// Chooses the object path for a request. A URL-decoded x-glad-altpath header wins over the
        /// URI path. One leading slash is removed from either source, so a header of
        /// "%2FDocs%2Fa.txt" gives "Docs/a.txt". A null DefaultPath with no header is returned as
        /// null.
        /// </summary>
        private string GetRequestObjectPath(string DefaultPath)
        {
            string altPath = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);

            if (!string.IsNullOrEmpty(altPath))
            {
                if (altPath.StartsWith("/"))
                {
                    altPath = altPath.Substring(1);
                }
                return altPath;
            }

            if (DefaultPath != null && DefaultPath.StartsWith("/"))
            {
                DefaultPath = DefaultPath.Substring(1);
            }
            return DefaultPath;
        }

        #region File System with full upload support
        /// <summary>
        /// Diagnostic endpoint that echoes its route value and flag back as text.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value, folder);
        }

        /// <summary>
        /// Diagnostic endpoint that echoes the request URL and the caller's remote address.
        /// </summary>
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            string ipAddress = GetIPAddressString();
            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(s3clone stor) @ " + ipAddress;
        }

        /// <summary>
        /// Reads the caller's address from the WCF remote endpoint message property of the current
        /// operation. It therefore works only inside a service call, where OperationContext.Current
        /// is set.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext context = OperationContext.Current;
            MessageProperties properties = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            string address = endpoint.Address;
            return address;
        }

        /// <summary>
        /// Same listing as Dir, returned as JSON.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(string path, bool folderonly)
        {
            return Dir(path, folderonly);
        }


        /// <summary>
        /// Prefixes the account's folder onto a bucket-relative path, then collapses each "//" pair
        /// into "/". For example, folder "abc" with "Docs/" gives "abc/Docs/", and folder "abc/"
        /// with "x" gives "abc//x", which becomes "abc/x". With an empty path and folder "abc" the
        /// result is "abc/". Without a folder, the path is returned unchanged.
        /// </summary>
        private static string GetRealPath(string path, StorageInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.folder))
            {
                return path;
            }
            else
            {
                path = info.folder + "/" + path;
                path = path.Replace("//", "/");
            }
            return path;
        }

        /// <summary>
        /// Builds the storage settings for this call from the x-glad-storeconfig header. It returns
        /// null when the header is missing or when a "*" descriptor comes without a valid system
        /// token. Every endpoint turns that null into an INVALID_CALL, Forbidden or Unauthorized
        /// reply before touching storage.
        /// </summary>
        private StorageInfo GetInfoFromHeader()
        {
            StorageInfo fromHeaders = new StorageInfo();

            String X2 = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];

            if (X2 == null) return null;

            VelteZoDescriptor gsdInfo = new VelteZoDescriptor();
            gsdInfo.fromXml(X2);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if( gsdInfo.AccessKeyId == "*" && !user.AccessTicket.CheckSystemToken(GetSysTokenFromHeader()) ) return null;

            // For "*" descriptors, the server's key, secret, bucket and access point from settings
            // replace the header values. The descriptor's Folder is left as sent.
            if( gsdInfo.AccessKeyId == "*" )
            {
                String AccessKeyId = Utils.GetTallanorSetting("AccessKey");
                String SecretKey = Utils.GetTallanorSetting("Secret");
                String Bucket = Utils.GetTallanorSetting("Bucket");

                gsdInfo.AccessKeyId = AccessKeyId;
                gsdInfo.SecretKey = SecretKey;
                gsdInfo.Bucket = Bucket;
                gsdInfo.AccessPoint = Utils.GetTallanorSetting("AccessPoint");
            }

            fromHeaders.GSD = gsdInfo;

            return fromHeaders;
        }

        private static AmazonS3Client GetS3CloneClient(StorageInfo StorageInfo)
        {

            AmazonS3Config config = new AmazonS3Config();
    

            if (string.IsNullOrEmpty(StorageInfo.accesspoint))
            {
                return null;
            }
            if (StorageInfo.accesspoint.ToLower().StartsWith("https://"))
            {
                config.WithCommunicationProtocol(S3Clone.S3.Model.Protocol.HTTPS);
                config.WithServiceURL(StorageInfo.accesspoint.Substring(8));

            }
            else if (StorageInfo.accesspoint.ToLower().StartsWith("http://"))
            {
                config.WithCommunicationProtocol(S3Clone.S3.Model.Protocol.HTTP);
                config.WithServiceURL(StorageInfo.accesspoint.Substring(7));
            }
            else
            {
                config.WithCommunicationProtocol(S3Clone.S3.Model.Protocol.HTTP);
                config.WithServiceURL(StorageInfo.accesspoint);
            }
            
            AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey, config);
            
            return client;
        }

        /// <summary>
        /// Lists one folder level. Subfolders come from CommonPrefixes and files from S3Objects,
        /// using a "/" delimiter. Paging uses the key-marker and max-keys request headers, and the
        /// next marker is handed back URL-encoded so the client can return it unchanged in
        /// key-marker.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(string path, bool folderonly)
        {
            path = GetRequestObjectPath(path);

            DirResult toRet = new DirResult();

            StorageInfo info = GetInfoFromHeader();
            if (info == null) //The new approach is to get the info from the header
            {
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.INVALID_CALL.ToString("f");
                return toRet;
            }

            String Marker = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            String PageSize = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["max-keys"];

            // If decoding the marker throws, the raw header value is kept.
            if (!string.IsNullOrEmpty(Marker))
            {
                try
                {
                    Marker = HttpUtility.UrlDecode(Marker);
                }
                catch (Exception)
                {

                }
            }


            // A missing or non-numeric max-keys leaves 0, and the limit is then left out so the
            // store applies its own default.
            int maxkeys = 0;
            int.TryParse(PageSize, out maxkeys);

            AmazonS3Client client = GetS3CloneClient(info);

            if (client == null)
            {
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                return toRet;
            }
            ListObjectsRequest request = new ListObjectsRequest();
            request.WithBucketName(info.bucket);
            request.WithDelimiter("/");

            if (!string.IsNullOrEmpty(Marker))
            {
                request.WithMarker(Marker);
            }

            if (maxkeys > 0)
            {
                request.WithMaxKeys(maxkeys);
            }

            // The trailing slash makes the prefix match only the folder's contents, so "Docs"
            // lists "Docs/..." and not "Docs2". An empty path stays empty, so the listing starts
            // at the account folder itself.
            if (!string.IsNullOrEmpty(path))
            {
                path += "/";
            }

            request.WithPrefix(GetRealPath(path, info));
            ListObjectsResponse resp = null;

            // A listing failure returns the exception message as Reason, without setting Success.
            try
            {
                resp = client.ListObjects(request);
            }
            catch (Exception ex)
            {
                toRet.Reason = ex.Message;
                return toRet;
            }

            toRet.IsTruncated = resp.IsTruncated;
            toRet.Marker = resp.NextMarker;
            if (!string.IsNullOrEmpty(toRet.Marker))
            {
                // The encoded NextMarker is what the client must send back in key-marker, and the
                // decoding step above reverses it.
                toRet.Marker = HttpUtility.UrlEncode(resp.NextMarker);
            }
            toRet.Path = path;

            toRet.Contents = new List<FileNode>();

            // Subfolders are added first. Any prefix whose FileNode key comes out empty is
            // dropped.
            foreach (String key in resp.CommonPrefixes)
            {
                FileNode fin = new FileNode(key);

                if (!string.IsNullOrEmpty(fin.Key))
                    toRet.Contents.Add(fin);

            }

            // Folder-only requests stop here, so no file entries are returned.
            if (folderonly)
            {
                toRet.Success = true;
                return toRet;
            }

            foreach (S3Object thisObj in resp.S3Objects)
            {
                FileNode node = new FileNode();
                String objectKey = thisObj.Key;
                // Only the last key segment is shown. "abc/Docs/a.txt" becomes "a.txt", while the
                // folder's own placeholder "abc/Docs/" becomes "" and, being zero-sized, is
                // skipped just below.
                int idx = objectKey.LastIndexOf("/");

                if (idx >= 0)
                {
                    objectKey = objectKey.Substring(idx + 1);
                }

                if (objectKey.Length == 0 && thisObj.Size == 0)
                {
                    continue;
                }

                node.ETag = thisObj.ETag;
                node.Key = objectKey;
                node.LastModified = thisObj.LastModified;
                node.Size = thisObj.Size;
                node.IsFolder = thisObj.Key.EndsWith("/");

                // Zero-size keys ending in "_$folder$" are treated as folder markers rather than
                // files. "Pics_$folder$" becomes a folder entry "Pics" unless a CommonPrefix with
                // that key was already added, which avoids listing the same folder twice. A key
                // that is only the suffix is dropped.
                if (node.Size == 0 && node.Key.EndsWith("_$folder$"))
                {
                    if (node.Key.Length > "_$folder$".Length)
                    {
                        node.Key = node.Key.Substring(0, node.Key.Length - "_$folder$".Length);

                        bool containsSprite = false;
                        foreach (String key in resp.CommonPrefixes)
                        {
                            if (node.Key == new FileNode(key).Key)
                            {
                                containsSprite = true;
                                break;
                            }
                        }
                        if (!containsSprite)
                        {
                            FileNode fin = new FileNode(node.Key);
                            toRet.Contents.Add(fin);
                        }
                    }

                    continue;
                }
                toRet.Contents.Add(node);
            }

            toRet.Success = true;
            return toRet;
        }

        /// <summary>
        /// Creates a folder for the caller's descriptor; the work is done by MkdirInternal.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MkDir(string path)
        {
            path = GetRequestObjectPath(path);

            StorageInfo info = GetInfoFromHeader();

            if (info == null) //The new approch is to get the info from the header
            {
                Result toRet = new Result();
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.INVALID_CALL.ToString("f");
                return toRet;
            }

            return MkdirInternal(path, info);
        }

        /// <summary>
        /// Creates a folder as an empty object whose key ends in "/". It is public and static so
        /// that SignupService can call it with settings it built itself. An empty path succeeds
        /// without any store call. Exceptions become Reason, with Success left unset.
        /// </summary>
        public static user.Result MkdirInternal(string path, StorageInfo StorageInfo)
        {
            Result toRet = new Result();
            try
            {
                if(string.IsNullOrEmpty(path))
                {
                    toRet.Success = true;
                    return toRet;
                }

                // The existence check lists "path/" with a delimiter. For path "Docs" with folder
                // "abc", the prefix is "abc/Docs/" and the key written is also "abc/Docs/".
                String foldercheck = path;
                if (!foldercheck.EndsWith("/"))
                {
                    foldercheck += "/";
                }

                AmazonS3Client client = GetS3CloneClient(StorageInfo);

                if (client == null)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return toRet;
                }

                ListObjectsRequest listObjectsRequest = new ListObjectsRequest();
                listObjectsRequest.WithBucketName(StorageInfo.bucket);
                listObjectsRequest.WithDelimiter("/");
                listObjectsRequest.WithPrefix(GetRealPath(foldercheck, StorageInfo));

                ListObjectsResponse respCheck = client.ListObjects(listObjectsRequest);

                // Any subfolder under the path gives CANT_CREATE_FOLDER. Any object, including an
                // existing placeholder, gives FILE_EXIST. In both cases nothing is written.
                if (respCheck.CommonPrefixes != null && respCheck.CommonPrefixes.Count > 0)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.CANT_CREATE_FOLDER.ToString("f");
                    return toRet;
                }
                if (respCheck.S3Objects != null && respCheck.S3Objects.Count > 0)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.FILE_EXIST.ToString("f");
                    return toRet;
                }

                PutObjectRequest putObjectRequest = new PutObjectRequest();
                putObjectRequest.WithBucketName(StorageInfo.bucket);
                putObjectRequest.WithKey(GetRealPath(path, StorageInfo) + "/");

                // An empty stream gives a zero-length placeholder, which Dir later skips as the
                // folder's own entry.
                putObjectRequest.InputStream = new MemoryStream();

                PutObjectResponse responseWriteObject = client.PutObject(putObjectRequest);

                toRet.Success = true;
            }
            catch (Exception e)
            {
                toRet.Reason = e.Message;
            }

            return toRet;
        }

        /// <summary>
        /// JSON form of MkDir.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(string path)
        {
            return MkDir(path);
        }

        /// <summary>
        /// Removes a folder only when it has no subfolders. Up to 100 keys directly under "path/",
        /// including its placeholder, are listed and deleted one request at a time. Deletes already
        /// done are not undone if a later one throws, because the exception only fills Reason.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result RmDir(string path)
        {
            path = GetRequestObjectPath(path);

            Result toRet = new Result();

            StorageInfo info = GetInfoFromHeader();

            if (info == null) //The new approch is to get the info from the header
            {
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.INVALID_CALL.ToString("f");
                return toRet;
            }

            try
            {
                AmazonS3Client client = GetS3CloneClient(info);

                if (client == null)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return toRet;
                }

                // The same value caps both the listing size and the delete counter.
                int deleteMax = 100; //Not more than 100 files

                ListObjectsRequest request = new ListObjectsRequest();
                request.WithBucketName(info.bucket);
                request.WithDelimiter("/");
                request.WithMaxKeys(deleteMax);
                request.WithPrefix(GetRealPath(path, info) + "/");

                ListObjectsResponse resp = client.ListObjects(request);

                // Any subfolder stops the operation with FOLDER_NOTEMPTY before anything is
                // deleted.
                if (resp.CommonPrefixes != null && resp.CommonPrefixes.Count > 0)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.FOLDER_NOTEMPTY.ToString("f");
                    return toRet;
                }

                foreach (S3Object obj in resp.S3Objects)
                {
                    DeleteObjectRequest req = new DeleteObjectRequest();
                    req.WithBucketName(info.bucket);
                    req.WithKey(obj.Key);

                    DeleteObjectResponse rep = client.DeleteObject(req);

                    // The counter falls once per delete. With a full page of 100 objects it
                    // reaches 0 after the hundredth delete, and DELETE_TOO_MANY_FILE is returned
                    // even though every listed object was removed.
                    deleteMax--;

                    if (deleteMax <= 0)
                    {
                        toRet.Success = false;
                        toRet.Reason = FAILED_REASON.DELETE_TOO_MANY_FILE.ToString("f");
                        return toRet;
                    }
                }

                toRet.Success = true;
            }
            catch (Exception e)
            {
                toRet.Reason = e.Message;
            }

            return toRet;
        }
        /// <summary>
        /// JSON form of RmDir.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRmDir(string path)
        {
            return RmDir(path);
        }

        /// <summary>
        /// Deletes a single object at the resolved key.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(string path)
        {
            Result toRet = new Result();

            path = GetRequestObjectPath(path);

            StorageInfo info = GetInfoFromHeader();

            if (info == null) //The new approch is to get the info from the header
            {
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.INVALID_CALL.ToString("f");
                return toRet;
            }

            try
            {
                AmazonS3Client client = GetS3CloneClient(info);

                if (client == null)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return toRet;
                }

                // HeadFileSize absorbs its own errors and returns 0, so a missing object does not
                // stop the delete that follows.
                long fileSize = HeadFileSize(path, info, client);

                DeleteObjectRequest req = new DeleteObjectRequest();
                req.WithBucketName(info.bucket);
                req.WithKey(GetRealPath(path, info));

                DeleteObjectResponse rep = client.DeleteObject(req);

                toRet.Success = true;
            }
            catch (Exception e)
            {
                toRet.Reason = e.Message;
            }

            return toRet;
        }

        /// <summary>
        /// JSON form of DeleteFile.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonDeleteFile(string path)
        {
            return DeleteFile(path);
        }

        /// <summary>
        /// JSON form of Rename.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRename(string path, string name)
        {
            return Rename(path, name);
        }

        /// <summary>
        /// Renames a file, or an empty folder, within its parent folder by copying the key,
        /// confirming the copy, and then deleting the source. A URL-decoded x-glad-newname header
        /// overrides the name query value.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(string path, string name)
        {
            Result toRet = new Result();

            string NewNameHeader = HttpContext.Current.Request.Headers["x-glad-newname"];

            if (!string.IsNullOrEmpty(NewNameHeader))
            {
                name = HttpUtility.UrlDecode(NewNameHeader);
            }

            path = GetRequestObjectPath(path);


            StorageInfo info = GetInfoFromHeader();
            if (info == null) //The new approch is to get the info from the header
            {
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.INVALID_CALL.ToString("f");
                return toRet;
            }

            /*
             * S3 is not a file system, this is only for stimulate fs like behavior, using these API against some S3Compatible Service will no work (they don't support folders)
             * */

            path = GetRealPath(path, info);

            string checkFolderPath = path + "/";

            try
            {
                // The destination keeps the source's parent. For path "abc/Docs/a.txt" and name
                // "b.txt", the destination is "abc/Docs/b.txt" and checkFolderPath is "a.txt/". A
                // path with no slash past index 0 uses the bare name and path + "/".
                int LastIndexOf = path.LastIndexOf('/');
                string destinationKey = name;

                if (LastIndexOf > 0)
                {
                    destinationKey = path.Substring(0, LastIndexOf + 1) + name;
                    checkFolderPath = path.Substring(LastIndexOf + 1) + "/";                  
                }

                AmazonS3Client client = GetS3CloneClient(info);

                if (client == null)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return toRet;
                }

                bool isFolder = false;
                #region Check The FileStruct
                // Listing with the bare path as prefix shows "path/" as a CommonPrefix when a
                // folder of that name exists. A prefix matches if it equals checkFolderPath, or if
                // it ends with checkFolderPath right after a "/". For example, "abc/Docs/a.txt/"
                // (15 characters) against "a.txt/" (6) splits at 9 into "abc/Docs/" and "a.txt/",
                // so the folder is detected.
                ListObjectsRequest listObjectsRequestA = new ListObjectsRequest();
                listObjectsRequestA.WithBucketName(info.bucket);
                listObjectsRequestA.WithDelimiter("/");
                listObjectsRequestA.WithPrefix(path); 

                ListObjectsResponse respCheckA = client.ListObjects(listObjectsRequestA);
           
                if (respCheckA.CommonPrefixes.Count > 0)
                {
                    foreach (string checkFile in respCheckA.CommonPrefixes)
                    {
                        if (checkFile.Length < checkFolderPath.Length)
                        {
                            continue;
                        }

                        if (checkFile == checkFolderPath)
                        {
                            isFolder = true;
                            break;
                        }
                        else
                        {
                            int lastchar = checkFile.Length - checkFolderPath.Length;
                            string firstpart = checkFile.Substring(0, lastchar);
                            if (!firstpart.EndsWith("/"))
                            {
                                continue;
                            }
                            string testPart = checkFile.Substring(lastchar);
                            if (testPart == checkFolderPath)
                            {
                                isFolder = true;
                                break;
                            }
                        }
                    }
                }
                #endregion
                //Even if it is the folder we need to check that the folder is valid and not corrupt
                if (isFolder)
                {
                    string folderpath = path;

                    if (!folderpath.EndsWith("/"))
                    {
                        folderpath = folderpath + "/";
                    }

                    ListObjectsRequest listObjectsRequest = new ListObjectsRequest();
                    listObjectsRequest.WithBucketName(info.bucket);
                    listObjectsRequest.WithDelimiter("/");
                    listObjectsRequest.WithPrefix(folderpath);

                    ListObjectsResponse respCheck = client.ListObjects(listObjectsRequest);

                    if (respCheck.CommonPrefixes.Count > 0 || respCheck.S3Objects.Count > 1)
                    {
                        toRet.Success = false;
                        toRet.Reason = FAILED_REASON.FOLDER_NOTEMPTY.ToString("f");
                        return toRet;
                    }

                    if (respCheck.CommonPrefixes.Count == 0 && respCheck.S3Objects.Count == 1)
                    {
                        if (respCheck.S3Objects[0].Key != folderpath)
                        {
                            toRet.Success = false;
                            toRet.Reason = FAILED_REASON.FOLDER_NOTEMPTY.ToString("f");
                            return toRet;
                        }
                    }
                }

                // The destination must be unused: any key or prefix under it gives "destination
                // not available". This is a prefix match, so for a file an existing "b.txt.bak"
                // also blocks "b.txt".
                ListObjectsRequest listObjectsRequest1 = new ListObjectsRequest();
                listObjectsRequest1.WithBucketName(info.bucket);

                listObjectsRequest1.WithDelimiter("/");
                if (isFolder)
                {
                    string folderpath = destinationKey;

                    if (!folderpath.EndsWith("/"))
                    {
                        folderpath = folderpath + "/";
                        listObjectsRequest1.WithPrefix(folderpath);
                    }

                }
                else
                {
                    listObjectsRequest1.WithPrefix(destinationKey);
                }
               
                ListObjectsResponse respCheck1 = client.ListObjects(listObjectsRequest1);

                if (respCheck1.CommonPrefixes.Count > 0 || respCheck1.S3Objects.Count > 0)
                {
                    toRet.Success = false;
                    toRet.Reason = "destination not available";
                    return toRet;
                }

                // For folders, only the placeholder key ("path/" to "dest/") is copied, which is
                // why non-empty folders were refused above.
                CopyObjectRequest copyRequest = new CopyObjectRequest();
                copyRequest.WithSourceBucket(info.bucket);
                copyRequest.WithDestinationBucket(info.bucket);
                if (isFolder)
                {
                    copyRequest.WithSourceKey(path + "/");
                    copyRequest.WithDestinationKey(destinationKey + "/");
                }
                else
                {
                    copyRequest.WithSourceKey(path);
                    copyRequest.WithDestinationKey(destinationKey);
                }

                client.CopyObject(copyRequest);

                //Check that the copy is a success
                ListObjectsRequest listObjectsRequest2 = new ListObjectsRequest();
                listObjectsRequest2.WithBucketName(info.bucket);
                listObjectsRequest2.WithDelimiter("/");
                listObjectsRequest2.WithPrefix(destinationKey);

                ListObjectsResponse respCheck2 = client.ListObjects(listObjectsRequest2);

                if( respCheck2.CommonPrefixes.Count <= 0 && respCheck2.S3Objects.Count <= 0)
                {
                    toRet.Success = false;
                    toRet.Reason = "rename copy failed";
                    return toRet;
                }


                DeleteObjectRequest req = new DeleteObjectRequest();
                req.WithBucketName(info.bucket);

                if (isFolder)
                {
                    req.WithKey(path + "/");
                }
                else
                {
                    req.WithKey(path);
                }
                
                client.DeleteObject(req);

                toRet.Success = true;
            }
            catch (Exception e)
            {
                toRet.Reason = e.Message;
            }

            return toRet;
        }

        /// <summary>
        /// XML form of CreateDownloadSessionCommon.
        /// </summary>
        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult CreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }
        
        /// <summary>
        /// JSON form of CreateDownloadSessionCommon.
        /// </summary>
        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }

        /// <summary>
        /// Asks the S3Clone client for a download session on the resolved key and returns its
        /// DownloadResult as is. Clients that identify as "html4browser" are refused before any
        /// header parsing. A missing descriptor sets StatusCode to Forbidden, and exceptions set
        /// BadRequest together with the message.
        /// </summary>
        private DownloadResult CreateDownloadSessionCommon(string path)
        {
            String useragent = WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];

            DownloadResult toRet = new DownloadResult();

            if (useragent != null && useragent == "html4browser")
            {
                toRet.Success = false;
                toRet.Reason = FAILED_REASON.HTML4_SESSION_NOT_SUPPORTED.ToString("f");
                return toRet;
            }


            path = GetRequestObjectPath(path);

            StorageInfo info = GetInfoFromHeader();
            if (info == null) //The new approch is to get the info from the header
            {
                toRet.Success = false;
                toRet.StatusCode = HttpStatusCode.Forbidden;
                return toRet;
            }

            try
            {
                AmazonS3Client client = GetS3CloneClient(info);

                if (client == null)
                {
                    toRet.Success = false;
                    toRet.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return toRet;
                }

                GetObjectRequest request = new GetObjectRequest();
                request.WithBucketName(info.bucket);
                request.WithKey(GetRealPath(path, info));

                toRet = client.GetObjectCreateSession(request);
            }
            catch (Exception e)
            {
                toRet.StatusCode = HttpStatusCode.BadRequest;
                toRet.StatusDescription = e.Message;

                toRet.Success = false;
                toRet.Reason = e.Message;
            }

            return toRet;
        }

        /// <summary>
        /// Returns no body. On success, the response carries a pre-signed HTTP GET URL in the
        /// AlternateUrl header, which the client fetches directly from the store. A missing
        /// descriptor answers 401 with INVALID_CALL, and exceptions answer 400 with the message as
        /// status description.
        /// </summary>
        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {
            user.Result metaResult = new user.Result();

            path = GetRequestObjectPath(path);

            StorageInfo info = GetInfoFromHeader();
            if (info == null) //The new approch is to get the info from the header
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = FAILED_REASON.INVALID_CALL.ToString("f");
                return null;
            }

            try
            {
                AmazonS3Client client = GetS3CloneClient(info);

                if (client == null)
                {
                    metaResult.Success = false;
                    metaResult.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return null;
                }

                GetPreSignedUrlRequest conf = new GetPreSignedUrlRequest();
                conf.WithBucketName(info.bucket);

                //The url stays valid for 30 minutes
                TimeSpan t = new TimeSpan(0, 30, 0);
                // The expiry is computed in local time and converted to UTC for signing. A call at
                // 10:00 local time gives a URL that stops working at 10:30.
                DateTime sessionEnd = DateTime.Now.Add(t);

                conf.WithExpires(sessionEnd.ToUniversalTime());

                conf.WithKey(GetRealPath(path, info));
                conf.WithProtocol(S3Clone.S3.Model.Protocol.HTTP);

                conf.WithVerb(S3Clone.S3.Model.HttpVerb.GET);

                string pathToFileOnClient = client.GetPreSignedURL(conf);


                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;


                WebOperationContext.Current.OutgoingResponse.Headers.Add("AlternateUrl", pathToFileOnClient);


            }
            catch (Exception e)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }

            return null;
        }

        /// <summary>
        /// JSON form of UploadFile.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// XML form of UploadFile.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// Does not receive the file body. It asks the S3Clone client for an upload session on the
        /// resolved key and returns the instructions it produces. A missing descriptor gives a
        /// Forbidden status string, and "html4browser" clients are refused after the client is
        /// built.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult UploadFile(string path, string useragent)
        {
            UploadResult res = new UploadResult();

            res.IsHomeDirectory = true;

            path = GetRequestObjectPath(path);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null) //The new approch is to get the info from the header
            {
                res.Status = HttpStatusCode.Forbidden.ToString();
                return res;
            }

            try
            {
                AmazonS3Client client = GetS3CloneClient(StorageInfo);

                if (client == null)
                {
                    res.Success = false;
                    res.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return res;
                }

                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                res.Status = "continue";
                res.Success = true;

                if (useragent != null && useragent == "html4browser")
                {
                    res.Success = false;
                    res.Reason = FAILED_REASON.HTML4_SESSION_NOT_SUPPORTED.ToString("f");
                    return res;
                }

                PutObjectRequest putRequest = new PutObjectRequest();
                putRequest.WithBucketName(StorageInfo.bucket);
                putRequest.WithKey(GetRealPath(path,StorageInfo));

                // An optional x-glad-contenttype header becomes the object's content type.
                String contentType = WebOperationContext.Current.IncomingRequest.Headers["x-glad-contenttype"];

                if (!string.IsNullOrEmpty(contentType))
                {
                    putRequest.WithContentType(contentType);
                }

                // The session call returns a new UploadResult, so IsHomeDirectory has to be set
                // again on it.
                res = client.PutObjectCreateSession(putRequest);
                res.IsHomeDirectory = true;

                // When the next step is a direct PUT to a URL, entries with empty values are added
                // for Content-Type and Date in Meta, and for Content-MD5 in Para. They are added
                // only where no entry of that name, compared case-insensitively across Meta,
                // already exists.
                if (res.Success && res.NextStep == NEXT_STEP.PUT_TO_URL.ToString("f"))
                {
                    bool hasContentType = false;
                    bool hasContentMd5 = false;
                    bool hasDate = false;

                    foreach (NamedValue meta in res.Meta)
                    {
                        if (meta.Name.ToLower() == "content-type")
                        {
                            hasContentType = true;
                        }
                        else if (meta.Name.ToLower() == "content-md5")
                        {
                            hasContentMd5 = true;
                        }
                        else if (meta.Name.ToLower() == "date")
                        {
                            hasDate = true;
                        }
                    }

                    if (!hasContentType)
                    {
                        NamedValue namedValue = new NamedValue();
                        namedValue.Name = "Content-Type";
                        namedValue.Value = "";
                        res.Meta.Add(namedValue);
                    }

                    if (!hasContentMd5)
                    {
                        NamedValue namedValue = new NamedValue();
                        namedValue.Name = "Content-MD5";
                        namedValue.Value = "";
                        res.Para.Add(namedValue);
                    }

                    if (!hasDate)
                    {
                        NamedValue namedValue = new NamedValue();
                        namedValue.Name = "Date";
                        namedValue.Value = "";
                        res.Meta.Add(namedValue);
                    }
                }
 
            }
            catch (Exception e)
            {
                // On failure, Status becomes "fail" and NextStep carries the exception message
                // instead of a step name.
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
                res.Status = "fail";
                res.NextStep = e.Message;
            }

            return res;
        }
        /// <summary>
        /// Reads object metadata for the resolved key. An AmazonS3Exception is reported as Success
        /// with FileExist false, which is how a missing object shows up. Any other exception gives
        /// Success false with the message. LastModified is copied as the raw header string.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public BasicFileInfo GetBasicFileInfo(string path)
        {
            BasicFileInfo fileinfo = new BasicFileInfo();

            path = GetRequestObjectPath(path);
 
            StorageInfo info = GetInfoFromHeader();
            if (info == null) //The new approch is to get the info from the header
            {
                fileinfo.Success = false;
                fileinfo.Reason = FAILED_REASON.INVALID_CALL.ToString("f");
                return fileinfo;
            }

            try
            {
                AmazonS3Client client = GetS3CloneClient(info);

                if (client == null)
                {
                    fileinfo.Success = false;
                    fileinfo.Reason = FAILED_REASON.AWS_ERROR.ToString("f");
                    return fileinfo;
                }

                GetObjectMetadataRequest request = new GetObjectMetadataRequest();
                request.WithBucketName(info.bucket);
                request.WithKey(GetRealPath(path, info));

                GetObjectMetadataResponse response = client.GetObjectMetadata(request);

                fileinfo.Success = true;
                fileinfo.FileExist = true;
                fileinfo.Size = response.ContentLength;
                fileinfo.ETag = response.ETag;
                fileinfo.LastModified = response.Headers["Last-Modified"];

                return fileinfo;
            }
            catch (AmazonS3Exception)
            {
            
                fileinfo.Success = true;
                fileinfo.FileExist = false;

                return fileinfo;
            }
            catch (Exception e)
            {
                fileinfo.Success = false;
                fileinfo.Reason = e.Message;
                return fileinfo;
            }
        }

        /// <summary>
        /// Returns the object's ContentLength, or 0 when the metadata request fails for any reason;
        /// the error is only traced. A 0 therefore cannot tell an empty object from a missing or
        /// unreachable one.
        /// </summary>
        private static long HeadFileSize(String path, StorageInfo StorageInfo, AmazonS3Client client)
        {
            long contentLen = 0;
            try
            {
                GetObjectMetadataRequest request = new GetObjectMetadataRequest();
                request.WithBucketName(StorageInfo.bucket);
                request.WithKey(GetRealPath(path, StorageInfo));

                GetObjectMetadataResponse response = client.GetObjectMetadata(request);

                contentLen = response.ContentLength;
 
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                contentLen = 0;
            }

            return contentLen;
        }
        #endregion

    }
}
