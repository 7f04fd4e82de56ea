/*
 * Serves an Amazon S3 bucket as a WCF REST file store, answering each request in XML or JSON.
 * Every storage call first turns the x-glad-storeconfig header into a StorageInfo through
 * GetInfoFromHeader. The path comes from the URI template or x-glad-altpath through
 * GetRequestObjectPath, and GetRealPath prefixes it with the descriptor's folder to form the
 * bucket key. Listing, folder creation and removal, delete, copy, move and rename are sequences of
 * list, copy and delete calls on an AmazonS3Client that is created per request and disposed
 * afterwards. Downloads and uploads never pass file bytes through the service: it returns
 * presigned URLs, browser form fields or SigV2-signed multipart requests that the client sends to
 * S3 itself. SignupService builds the descriptor that later comes back in that header, and most
 * failures are reported in Result objects rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Xml;
using System.IO;
using System.Diagnostics;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Amazon.Util;
using System.Runtime.InteropServices;
using System.ServiceModel.Activation;
using System.Web;
using Amazon;
using System.ServiceModel.Web;
using System.Net;
using System.ServiceModel.Channels;
using user;

namespace VelteZo
{
    /// <summary>
    /// Information, Storage Service
    /// </summary>

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service1 : IVelteZo, IStorageService2, IStorageService
    {
        /// <summary>
        /// Diagnostic endpoint that returns a plain string with the request URL and the caller's
        /// remote address. It needs both an ASP.NET HttpContext and a WCF operation context, so it
        /// only answers under ASP.NET compatibility hosting.
        /// </summary>
        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            string ip = GetIPAddressString();
            string uri = HttpContext.Current.Request.Url.AbsoluteUri;
            
            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IMelbevexStorage @ " + ip;
        }

        /// <summary>
        /// Get Token from Http header
        /// </summary>
        /// <returns></returns>
        static private string GetTokenFromHeader()
        {
            // Returns null when the caller sent no x-glad-token header. SignupService hands the
            // value to UserMgmtLib as it is.
            string strToken = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
            return strToken;
        }


        /// <summary>
        /// The x-glad-systok value read here goes to AccessTicket.CheckSystemToken in SignupService
        /// and GetInfoFromHeader. There it decides whether the request may run at all, or whether
        /// it may use the server's configured account.
        /// </summary>
        static private string GetSysTokenFromHeader()
        {
            string strSysTok = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
            return strSysTok;
        }

        /// <summary>
        /// Produces the storage descriptor XML for a signup and returns it in Result.Context. The
        /// steps run in order: system token check, metadata lookup through UserMgmtLib at the
        /// caller-given WcfEndPoint, folder creation on S3, then filling and serialising the
        /// descriptor. Any step that fails returns early, and no later step runs.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
            user.Result result = new user.Result();

            // The system token is checked before any user lookup or S3 write. A failure sets
            // Success false and Reason system_token_wrong.
            string strSysTok = GetSysTokenFromHeader();
            if (user.AccessTicket.CheckSystemToken(strSysTok) == false)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.system_token_wrong.ToString();
                return result;
            }

            string strToken = GetTokenFromHeader();
            // An empty or null domain user is replaced by "." before the metadata lookup.
            if (string.IsNullOrEmpty(DomainUser))
                DomainUser = ".";



            string endpoint;

            string requrl = HttpContext.Current.Request.Url.AbsoluteUri;
            int index = requrl.LastIndexOf("/");
            if (index > 0)
            {
                requrl = requrl.Substring(0, index + 1);
            }

            endpoint = requrl;

            // The UserMgmtLib client is bound to the WcfEndPoint the caller supplied and carries
            // the caller's x-glad-token for the metadata request.
            UserMgmtLib user2 = new UserMgmtLib(WcfEndPoint);

            user2.x_glad_token = strToken;

            // If the metadata lookup fails, its Reason is passed back and Success is not set here.
            // Nothing has been written to S3 at this point.
            user.MetaResult res = user2.User_GetMeta(DomainUser, user.Common.HomeStorageServiceString, "service_storage");

            if (res.Success == false)
            {

                result.Reason = res.Reason;
                return result;
            }

            string reason = res.Reason;

            
            // Descriptor is XML that SignupInfo.fromXml parses. It supplies the BringOwnAccount
            // flag, the account, bucket and folder fields, and ServiceGuid.
            SignupInfo si = new SignupInfo();
            si.fromXml(Descriptor);

            user.VelteZoDescriptor gsd = null;
            // With BringOwnAccount the caller's own key, secret, bucket and folder go into the
            // descriptor, and Documents and Pictures are created in that account. The
            // MkdirInternal results do not affect the outcome, so folders that already exist
            // (dir_exist or file_exist) do not stop the signup.
            if (si.BringOwnAccount)
            {
                gsd = new user.VelteZoDescriptor();
                gsd.AccessKeyId = si.AccessKeyId;
                gsd.SecretKey = si.SecretKey;
                gsd.Bucket = si.Bucket;
                gsd.Folder = si.Folder;

                user.StorageInfo storageInfo = new user.StorageInfo();
                storageInfo.GSD = gsd;

                Service1.MkdirInternal("Documents", storageInfo);
                Service1.MkdirInternal("Pictures", storageInfo);

            }
            else
            {
                //let's provision a storage space
                gsd = new user.VelteZoDescriptor();

                // A new GUID becomes the user's folder inside the shared bucket, so each
                // provisioned signup gets its own key prefix.
                string secretGuid = Guid.NewGuid().ToString();

                string key = Utils.GetTallanorSetting("AccessKey");
                string secret = Utils.GetTallanorSetting("Secret");
                string bucket = Utils.GetTallanorSetting("Bucket");

                // The Bucket2 setting takes precedence. When it is unset or empty, the Bucket
                // setting is used for both the folders and the descriptor.
                string bucketWild = Utils.GetTallanorSetting("Bucket2");
                if (string.IsNullOrEmpty(bucketWild))
                    bucketWild = bucket;

                //let's create initial folder 

                user.VelteZoDescriptor storagedescriptor = new user.VelteZoDescriptor();
                // The folders are created with the configured key and secret directly, because the
                // descriptor returned to the caller holds no real credentials.
                storagedescriptor.AccessKeyId = key;
                storagedescriptor.SecretKey = secret;
                storagedescriptor.Bucket = bucketWild;

                user.StorageInfo tmpInfo = new user.StorageInfo();
                tmpInfo.GSD = storagedescriptor;

                //Create folders                
                Service1.MkdirInternal(secretGuid, tmpInfo);
                // The GUID root is created first, then Documents and Pictures beneath it. Each is
                // a zero-byte key ending in "/", for example "<guid>/Documents/".
                Service1.MkdirInternal(secretGuid + "/Documents", tmpInfo);
                Service1.MkdirInternal(secretGuid + "/Pictures", tmpInfo);
                
                // The returned descriptor carries the "*2" marker and a null secret instead of the
                // real key. GetInfoFromHeader later swaps the marker for the configured key and
                // secret but keeps this bucket and the GUID folder, so later calls stay inside the
                // provisioned prefix.
                gsd.AccessKeyId = "*2";
                gsd.SecretKey = null;                
                gsd.Bucket = bucketWild;
                gsd.Folder = secretGuid;
            }

            // ServiceType, Endpoint and Guid are set the same way on both branches.
            gsd.ServiceType = 9;

            gsd.Endpoint = endpoint;

            // A ServiceGuid of Guid.Empty, either missing from the XML or explicitly zero, falls
            // back to Common.VelteZoGuid.
            if (si.ServiceGuid == Guid.Empty)
                si.ServiceGuid = user.Common.VelteZoGuid;

            gsd.Guid = si.ServiceGuid.ToString();

            // toXml produces the same VelteZoDescriptor form that GetInfoFromHeader parses from
            // the x-glad-storeconfig header.
            String finalStr = gsd.toXml();

            result.Context = finalStr;
            result.Success = true;

            return result;
        }


        /// <summary>
        /// Logs the request and returns a new Result without touching storage; none of the three
        /// parameters is read.
        /// </summary>
        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result CancelService(string Token, string DomainUser, string License)
        {
            Utils.log("Cancel Service Request");


            user.Result result = new user.Result();
            return result;
        }
        /// <summary>
        /// The static field initializer calls SetConnectionLimit once, when the type is first used.
        /// It raises ServicePointManager.DefaultConnectionLimit to 1000 for the whole process,
        /// which lets more concurrent outgoing HTTP connections per host run for the S3 calls made
        /// by parallel requests.
        /// </summary>
        static int CurrentConnectionLimit = SetConnectionLimit();
        static  int SetConnectionLimit()
        {
            try
            {
                ServicePointManager.DefaultConnectionLimit = 1000;
                return ServicePointManager.DefaultConnectionLimit;
            }
            catch (Exception)
            { 
            }

            // Reached only if setting the limit threw. The field then holds 0 and the process
            // keeps its previous limit.
            return 0;
        }

        /// <summary>
        /// Chooses the object path for an operation. A URL-decoded x-glad-altpath header, when
        /// present and non-empty, replaces the path from the URI template. One leading slash is
        /// removed from whichever is used, so "/Documents/a.txt" becomes "Documents/a.txt" and keys
        /// built later do not start with "/". A null default path with no header comes back as
        /// null.
        /// </summary>
        string GetRequestObjectPath(string DefaultPath)
        {
            string userpath = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);
            if (!string.IsNullOrEmpty(userpath))
            {
                if (userpath.StartsWith("/"))
                {
                    userpath = userpath.Substring(1);
                }

                return userpath;
            }

            // Only a single leading slash is removed: "//x" becomes "/x".
            if (DefaultPath != null && DefaultPath.StartsWith("/"))
            {
                DefaultPath = DefaultPath.Substring(1);
            }
            
            return DefaultPath;
        }

        /// <summary>
        /// Diagnostic echo of the wildcard path and the folder query flag.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value, folder);
        }
        /// <returns>hello world</returns>
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            string ip = GetIPAddressString();
            string uri = HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(gladstor) @ " + ip;
        }

        /// <summary>
        /// Reads RemoteEndpointMessageProperty from the incoming WCF message properties. It depends
        /// on OperationContext.Current, so it only works while a service operation is running.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext ctx = OperationContext.Current;
            System.ServiceModel.Channels.MessageProperties props = ctx.IncomingMessageProperties;
            System.ServiceModel.Channels.RemoteEndpointMessageProperty remote = props[System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name]
                            as System.ServiceModel.Channels.RemoteEndpointMessageProperty;
            string ipinfo = remote.Address;
            return ipinfo;
        }

        /// <summary>
        /// default, get a directory
        /// </summary>
        /// <param name="path">new path</param>
        /// <param name="folderonly">f=true, only get folder list</param>
        /// <returns>dirresult with a list of fileinfo</returns>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public user.DirResult JsonDir(string path, bool folderonly)
        {
            // JSON form of Dir. The same headers, paging and folder-only flag apply because the
            // call is passed straight through.
            return Dir(path, folderonly);
        }

        /// <summary>
        /// Builds the bucket key by prefixing the path with info.folder, so several users' trees
        /// can share one bucket. A null info or an empty folder returns the path unchanged. After
        /// joining, each "//" pair is collapsed; for example, folder "abc/" and path "Documents/x"
        /// give "abc//Documents/x" and then "abc/Documents/x". An empty path gives "abc/".
        /// </summary>
        private static string GetRealPath(string path, user.StorageInfo info)
        {
            if (info == null)
                return path;

            if (string.IsNullOrEmpty(info.folder))
                return path;


            path = info.folder + "/" + path;

            path = path.Replace("//", "/");

            return path;
        }


        /// <summary>
        /// Turns the x-glad-storeconfig XML into the StorageInfo every storage operation needs. A
        /// null return means there is no usable configuration, and callers answer with
        /// bad_store_config, Forbidden or Unauthorized. A missing header returns null before any
        /// parsing.
        /// </summary>
        private user.StorageInfo GetInfoFromHeader()
        {
            //x-glad-storeconfig
            user.StorageInfo StorageInfo = new user.StorageInfo();

            string strStoreConfig = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];

            if (strStoreConfig == null)
                return null;


            // fromXml fills the descriptor from the header. The AccessKeyId values compared below
            // are the raw strings from that XML.
            user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
            gsd.fromXml(strStoreConfig);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if ((gsd.AccessKeyId == "*" || gsd.AccessKeyId == "*2") && user.AccessTicket.CheckSystemToken(GetSysTokenFromHeader()) == false)
                return null;

            // The "*" marker replaces key, secret and bucket with the configured AccessKey, Secret
            // and Bucket. "*2", the form SignupService hands out, replaces only key and secret and
            // keeps the descriptor's own bucket and folder. Both markers set
            // UseDefaultConfigAccout, which enables the duplicate-content lookup during uploads.
            // Any other key is used as the caller's own account with UseDefaultConfigAccout false.
            if (gsd.AccessKeyId == "*")
            {
                string key, secret, bucket;
                key = Utils.GetTallanorSetting("AccessKey");
                secret = Utils.GetTallanorSetting("Secret");
                bucket = Utils.GetTallanorSetting("Bucket");

                gsd.AccessKeyId = key;
                gsd.SecretKey = secret;
                gsd.Bucket = bucket;
                StorageInfo.UseDefaultConfigAccout = true;
            }
            else
            {
                if (gsd.AccessKeyId == "*2")
                {
                    string key, secret;
                    key = Utils.GetTallanorSetting("AccessKey");
                    secret = Utils.GetTallanorSetting("Secret");

                    gsd.AccessKeyId = key;
                    gsd.SecretKey = secret;

                    StorageInfo.UseDefaultConfigAccout = true;
                }
                else
                {

                    StorageInfo.UseDefaultConfigAccout = false;
                }
            }

            StorageInfo.GSD = gsd;
            return StorageInfo;
        }


        /// <summary>
        /// get directory and file list
        /// </summary>
        /// <param name="path">new path</param>
        /// <param name="folderonly">f=true, only get folder list</param>
        /// <returns>dirresult with a list of fileinfo</returns>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.DirResult Dir(string path, bool folderonly)
        {

            // The path is resolved from the header or the template first. The folder prefix is
            // added only when the list prefix is built, so result.Path stays relative to the
            // user's folder.
            path = GetRequestObjectPath(path);
            //every operation need to get original path from http header

            user.DirResult result = new user.DirResult();

            user.StorageInfo si = GetInfoFromHeader();
            if (si == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }


            // Paging works through request headers. key-marker is the URL-encoded NextMarker that
            // an earlier Dir response returned, and max-keys caps the page size. A missing or
            // unparsable max-keys leaves keysnumber at 0, so no MaxKeys is sent and S3's default
            // page size applies.
            string key_marker = WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            string max_keys = WebOperationContext.Current.IncomingRequest.Headers["max-keys"];
            if (string.IsNullOrEmpty(key_marker) == false)
            {
                try
                {
                    // A marker that fails to decode is kept exactly as received.
                    key_marker = HttpUtility.UrlDecode(key_marker);
                }
                catch (Exception)
                { 
                }
            }

            int keysnumber = 0;
            int.TryParse(max_keys, out keysnumber);


            ListObjectsResponse response = null;

            // A new client is made from the descriptor's key and secret and disposed as soon as
            // the listing returns.
            using (AmazonS3Client client = new AmazonS3Client(si.accesskey, si.secretkey))
            {
                ListObjectsRequest request = new ListObjectsRequest();

                request.WithBucketName(si.bucket);
                // With delimiter "/", S3 returns only direct children: subfolders as
                // CommonPrefixes and files as S3Objects.
                request.WithDelimiter("/");

                if (string.IsNullOrEmpty(key_marker) == false)
                {
                    request.WithMarker(key_marker);
                }

                if (keysnumber > 0)
                {
                    request.WithMaxKeys(keysnumber);
                }

                // A non-empty path gets a trailing slash so that the prefix matches the folder's
                // contents and not siblings that share its start; "Doc" alone would also match
                // "Docs/". An empty path lists the user's root, which GetRealPath turns into the
                // folder plus "/", or into "" when there is no folder.
                if (string.IsNullOrEmpty(path) == false)
                {
                    path += "/";
                }


                request.WithPrefix(GetRealPath(path, si));

                try
                {
                    // A failed listing returns the exception message as Reason, with Success not
                    // set.
                    response = client.ListObjects(request);
                }
                catch (Exception e)
                {
                    result.Reason = e.Message;
                    return result;
                }
            }


            // IsTruncated tells the client whether to ask again. NextMarker is URL-encoded before
            // being returned, matching the UrlDecode applied to key-marker above.
            result.IsTruncated = response.IsTruncated;
            result.Marker = response.NextMarker;

            if (string.IsNullOrEmpty(result.Marker) == false)
            {
                result.Marker = System.Web.HttpUtility.UrlEncode(response.NextMarker);
            }

            result.Path = path;
            result.Contents = new List<user.FileNode>();


            // Each common prefix becomes a FileNode through its string constructor. Entries whose
            // Key comes out empty are not added.
            foreach (string item in response.CommonPrefixes)
            {
                user.FileNode fi = new user.FileNode(item);
                
                //to keep consistent, skip empty key
                if (string.IsNullOrEmpty(fi.Key) == false)
                    result.Contents.Add(fi);
            }

            // With f=true the reply holds folders only, and the file objects of this page are
            // ignored.
            if (folderonly == true)
            {
                result.Success = true;
                return result;
            }

            foreach (S3Object o in response.S3Objects)
            {
                user.FileNode fi = new user.FileNode();

                // Only the name after the last slash is kept; for example, key
                // "abc/Documents/a.txt" gives "a.txt". A key ending in "/" gives an empty name.
                // When such a key also has size 0, it is a folder marker of the kind MkdirInternal
                // writes, and it is skipped.
                string file = o.Key;
                int index = file.LastIndexOf("/");
                if (index >= 0)
                {
                    file = file.Substring(index + 1);
                }
                //if folder has been created by third party tool
                if (file.Length == 0 && o.Size == 0) //system folder,skip
                {
                    continue;
                }

                fi.ETag = o.ETag;
                fi.Key = file;
                fi.LastModified = o.LastModified;
                fi.Size = o.Size;
                // A key ending in "/" reaches this line only when its size is above 0. It is then
                // listed as a folder with an empty Key.
                fi.IsFolder = (o.Key.EndsWith("/"));

                result.Contents.Add(fi);
            }

            result.Success = true;
            return result;
        }

        /// <summary>
        /// create new directory
        /// </summary>
        /// <param name="path">new path</param>
        /// <returns>result</returns>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MkDir(string path)
        {
            // MkDir resolves the path and the descriptor, then hands the work to MkdirInternal.
            // SignupService also calls MkdirInternal directly, with a descriptor it builds itself.
            path = GetRequestObjectPath(path);
            
            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                user.Result result0 = new user.Result();
                result0.Success = false;
                result0.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result0;
            }
            
            return MkdirInternal(path, StorageInfo);
        }


        /// <summary>
        /// Creates a folder as a zero-byte object whose key is the real path followed by "/". It
        /// first lists with that key as prefix and refuses when anything is already there: a
        /// subfolder gives dir_exist, and any object, including an existing marker, gives
        /// file_exist. An empty or null path returns Success without any S3 call. Exceptions become
        /// Reason, with Success left unset.
        /// </summary>
        public static user.Result MkdirInternal(string path, user.StorageInfo StorageInfo)
        {

            user.Result result = new user.Result();

            try
            {
                if (string.IsNullOrEmpty(path) == true)
                {
                    result.Success = true;
                    return result;
                }


                // pathCopy is used only for the existence check; for example, "Documents" is
                // checked as "Documents/" so that a file named "Documents" alone does not count.
                string pathCopy = path;
                if (pathCopy.EndsWith("/") == false)
                {
                    pathCopy = pathCopy + "/";
                }





                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    ListObjectsRequest request = new ListObjectsRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    request.WithDelimiter("/");
                    request.WithPrefix(GetRealPath(pathCopy, StorageInfo));


                    ListObjectsResponse response2 = client.ListObjects(request);
                    if (response2.CommonPrefixes != null && response2.CommonPrefixes.Count != 0)
                    {
                        result.Success = false;
                        result.Reason = user.FAILED_REASON.dir_exist.ToString("f");
                        return result;
                    }

                    if (response2.S3Objects != null && response2.S3Objects.Count != 0)
                    {
                        result.Success = false;
                        result.Reason = user.FAILED_REASON.file_exist.ToString("f");
                        return result;
                    }
                    //we need to make sure to the path has no "/" as its leading charactor
                    PutObjectRequest putRequest = new PutObjectRequest();

                    putRequest.WithBucketName(StorageInfo.bucket);

                    // The trailing "/" makes this the folder marker object. The empty MemoryStream
                    // keeps its size at 0, which is what Dir skips when listing.
                    putRequest.WithKey(GetRealPath(path, StorageInfo) + "/");
                    putRequest.InputStream = new MemoryStream();

                    PutObjectResponse response = client.PutObject(putRequest);

                    result.Success = true;
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }


        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonMkDir(string path)
        {
            // JSON form of MkDir with a bare body; the result is the same as MkDir's.
            return MkDir(path);
        }


        /// <summary>
        /// remove directory
        /// </summary>
        /// <param name="path">new path</param>
        /// <returns>result</returns>
        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result RmDir(string path)
        {
            // Removes a folder in one pass. It refuses with unempty_folder when the folder holds
            // any subfolder. Otherwise it deletes every object directly under it, including its
            // own marker, from a single listing of at most 100 keys.
            path = GetRequestObjectPath(path);

            user.Result result = new user.Result();

            user.StorageInfo si = GetInfoFromHeader();
            if (si == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }


            try
            {
                using (AmazonS3Client client = new AmazonS3Client(si.accesskey, si.secretkey))
                {
                    // maxkey caps both the listing size and the number of deletions, and drops by
                    // one after each delete. For example, three files plus the marker take four
                    // deletions, leave maxkey at 96, and end in Success. After the hundredth
                    // deletion it reaches 0 and the call returns delete_items_allow_is_exceeded,
                    // with those 100 objects already removed.
                    int maxkey = 100;

                    ListObjectsRequest request = new ListObjectsRequest();

                    request.WithBucketName(si.bucket);
                    request.WithDelimiter("/");
                    request.WithMaxKeys(maxkey);
                    request.WithPrefix(GetRealPath(path, si) + "/");

                    ListObjectsResponse response = client.ListObjects(request);

                    // The subfolder check runs before any delete, so a folder that has subfolders
                    // is left fully intact.
                    if (response.CommonPrefixes != null && response.CommonPrefixes.Count != 0)
                    {
                        result.Success = false;
                        result.Reason = user.FAILED_REASON.unempty_folder.ToString("f");
                        return result;
                    }

                    // Deletes run one key at a time. An exception stops the loop with its message
                    // as Reason, and objects deleted before it stay deleted.
                    foreach (S3Object o in response.S3Objects)
                    {
                        DeleteObjectRequest request2 = new DeleteObjectRequest();

                        request2.WithBucketName(si.bucket);
                        request2.WithKey(o.Key);
                        DeleteObjectResponse ret = client.DeleteObject(request2);

                        maxkey--;
                        if (maxkey <= 0)
                        {
                            result.Success = false;
                            result.Reason = user.FAILED_REASON.delete_items_allow_is_exceeded.ToString("f");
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
        public user.Result JsonRmDir(string path)
        {
            return RmDir(path);
        }

        /// <summary>
        /// delete file
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns></returns>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result DeleteFile(string path)
        {
            // Deletes the object at the real path. Success means DeleteObject returned without an
            // exception. S3 also accepts a delete of a key that does not exist, so a missing file
            // is reported as success too.
            user.Result result = new user.Result();

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }


            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    // HeadFileSize sends a metadata request and returns 0 instead of throwing when
                    // the object cannot be read, so a missing object does not stop the delete.
                    long size = HeadFileSize(path, StorageInfo, client);


                    //we need to make sure to the path has no "/" as its leading charactor
                    DeleteObjectRequest request = new DeleteObjectRequest();

                    request.WithBucketName(StorageInfo.bucket);

                    request.WithKey(GetRealPath(path, StorageInfo));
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
        public user.Result JsonDeleteFile(string path)
        {
            return DeleteFile(path);
        }

        /// <summary>
        /// move or copy a file to the name given in the x-glad-newname header
        /// </summary>
        /// <param name="File">file full path</param>
        /// <returns>result</returns>        
        [WebInvoke(Method = "PUT", UriTemplate = "movefile/{*File}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MoveFile(string File)
        {
            // Copies File to the path given in x-glad-newname within the same bucket, then deletes
            // the source. If x-glad-copyonly is "true" in any letter case, the source is kept.
            user.Result result = new user.Result();

            string newfile = HttpContext.Current.Request.Headers["x-glad-newname"];
            string copyonly = HttpContext.Current.Request.Headers["x-glad-copyonly"];

            // delOld true means the source is kept and only the copy is made.
            bool delOld = false;

            if (string.IsNullOrEmpty(copyonly) == false)
            {
                if (String.Compare(copyonly, "true", true) == 0)
                {
                    delOld = true;
                }
            }

            // A missing new name returns "Parameter missing" before the descriptor is read, with
            // Success unset.
            if (string.IsNullOrEmpty(newfile) == true)
            {
                result.Reason = "Parameter missing";
                return result;
            }

            File = GetRequestObjectPath(File);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }
            File = GetRealPath(File, StorageInfo);

            // The new name is URL-decoded, then both it and the source get the user's folder
            // prefix. Both are full paths, not just file names.
            newfile = System.Web.HttpUtility.UrlDecode(newfile);
            newfile = GetRealPath(newfile, StorageInfo);

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    CopyObjectRequest request = new CopyObjectRequest();
                    request.WithSourceBucket(StorageInfo.bucket);

                    request.WithDestinationBucket(StorageInfo.bucket);

                    request.WithSourceKey(File);
                    request.WithDestinationKey(newfile);

                    CopyObjectResponse response = client.CopyObject(request);


                    // The copy counts as successful only when a response exists and its XML has no
                    // <Error> element. The delete runs only after that, so a failed copy never
                    // removes the source.
                    if (response != null && response.ResponseXml.IndexOf("<Error>") == -1)
                    {
                        if (delOld == true)
                        {
                            result.Success = true;
                        }
                        else
                        {
                            DeleteObjectRequest delete = new DeleteObjectRequest();

                            delete.WithBucketName(StorageInfo.bucket);
                            delete.WithKey(File);

                            DeleteObjectResponse delresponse = client.DeleteObject(delete);

                            // If the delete reply contains <Error>, Success stays unset even
                            // though the copy already exists at the new key.
                            if (delresponse != null && delresponse.ResponseXml.IndexOf("<Error>") == -1)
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
        /// move or copy the files of a folder to the folder given in the x-glad-newname header
        /// </summary>
        /// <param name="Folder">folder full path</param>
        /// <returns>result</returns>        
        [WebInvoke(Method = "PUT", UriTemplate = "movefolderfiles/{*Folder}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MoveFolderFiles(string Folder)
        {
            // Moves or copies the files directly under Folder into the folder named by
            // x-glad-newname, keeping their file names. For example, Folder "a" with new name "b"
            // turns "a/x.txt" into "b/x.txt". Subfolders are not visited, and the folder's own
            // marker object is skipped. x-glad-copyonly works as in MoveFile.
            user.Result result = new user.Result();

            string newfile = HttpContext.Current.Request.Headers["x-glad-newname"];
            string copyonly = HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool delOld = false;

            if (string.IsNullOrEmpty(copyonly) == false)
            {
                if (String.Compare(copyonly, "true", true) == 0)
                {
                    delOld = true;
                }
            }

            if (string.IsNullOrEmpty(newfile) == true)
            {
                result.Reason = "Parameter missing";
                return result;
            }

            Folder = GetRequestObjectPath(Folder);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }

            Folder = GetRealPath(Folder, StorageInfo);

            newfile = System.Web.HttpUtility.UrlDecode(newfile);
            newfile = GetRealPath(newfile, StorageInfo);


            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    // count limits one call. Once it passes 50, that is after the 51st file has
                    // been handled, the call returns allow_is_exceeded and the remaining files
                    // stay where they were. Only the first page of the listing is read.
                    int count = 0;

                    ListObjectsRequest request = new ListObjectsRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    request.WithDelimiter("/");
                    request.WithPrefix(Folder + "/");

                    ListObjectsResponse response2 = client.ListObjects(request);

                    foreach (S3Object o in response2.S3Objects)
                    {
                        // The folder's own marker key equals Folder + "/" and is not moved.
                        if (o.Key == Folder + "/")
                            continue;

                        // The file name is the text after the last slash. For a direct child,
                        // copyKey rebuilds the same key as o.Key.
                        int slashIndex = o.Key.LastIndexOf('/');
                        string fileName = o.Key.Substring(slashIndex + 1);

                        string copyKey = Folder + "/" + fileName;
                        string newKey = newfile + "/" + fileName;
                        {
                            CopyObjectRequest request2 = new CopyObjectRequest();
                            request2.WithSourceBucket(StorageInfo.bucket);

                            request2.WithDestinationBucket(StorageInfo.bucket);

                            request2.WithSourceKey(copyKey);
                            request2.WithDestinationKey(newKey);

                            CopyObjectResponse response = client.CopyObject(request2);

                            // Any copy or delete error returns at once. Files handled before it
                            // stay moved or copied.
                            if (response == null || response.ResponseXml.IndexOf("<Error>") != -1)
                            {
                                result.Reason = "Failed to copy";
                                return result;
                            }

                            if (delOld == false)
                            {
                                DeleteObjectRequest request3 = new DeleteObjectRequest();

                                request3.WithBucketName(StorageInfo.bucket);
                                request3.WithKey(copyKey);

                                DeleteObjectResponse delResponse = client.DeleteObject(request3);

                                if (delResponse == null || delResponse.ResponseXml.IndexOf("<Error>") != -1)
                                {
                                    result.Reason = "Failed to delete original copy";
                                    return result;
                                }
                            }

                        }

                        count++;

                        if (count > 50)
                        {
                            result.Reason = user.FAILED_REASON.allow_is_exceeded.ToString();
                            return result;
                        }
                    }
                }
                // Success is set only after every listed file was handled without an early return.
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }


            return result;
        }


        /// <summary>
        /// if has function, fill the value to true
        /// </summary>
        /// <returns></returns>
        [WebInvoke(Method = "GET", UriTemplate = "storageplugininfo", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public user.StoragePluginInfo GetStoragePluginInfo()
        {
            // Reports FileMove as supported. The other flags of StoragePluginInfo keep their
            // default values.
            user.StoragePluginInfo spi = new user.StoragePluginInfo();
            spi.FileMove = true;
            spi.Success = true;
            return spi;
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonRename(string path, string name)
        {
            // JSON form of Rename. The x-glad-newname header still overrides the name query value.
            return Rename(path, name);
        }

        /// <summary>
        /// Moves a folder from OldPath to NewPath; Rename passes both with a trailing "/". Each
        /// direct file is copied to NewPath plus its name and the source is deleted, then the
        /// folder's own marker object is moved the same way. Exceptions become Reason with Success
        /// unset.
        /// </summary>
        public user.Result RenameFolder(user.StorageInfo StorageInfo, string OldPath, string NewPath, bool delOld = true)
        {
            user.Result result = new user.Result();

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    ListObjectsRequest request = new ListObjectsRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    request.WithDelimiter("/");
                    request.WithPrefix(OldPath);

                    ListObjectsResponse response2 = client.ListObjects(request);

                    // The call gives up with too_many_items when the folder holds any subfolder or
                    // more than 10 files, before anything is moved. A folder with exactly 10 files
                    // is still renamed.
                    if (response2.CommonPrefixes.Count != 0 || response2.S3Objects.Count > 10)
                    {
                        result.Reason = user.FAILED_REASON.too_many_items.ToString();
                        return result;
                    }

                    //Folders first
                    foreach (string folder in response2.CommonPrefixes)
                    {
                        string tmp = folder.Substring(0, folder.Length - 1);
                        int slashIndex = tmp.LastIndexOf('/');
                        tmp = tmp.Substring(slashIndex + 1);

                        result = RenameFolder(StorageInfo, OldPath + tmp + "/", NewPath + tmp + "/");

                        if (result.Success == false)
                            return result;
                    }

                    foreach (S3Object o in response2.S3Objects)
                    {
                        // The marker key equals OldPath. It is skipped here and moved last, after
                        // the files.
                        if (o.Key == OldPath)
                            continue;

                        int slashIndex = o.Key.LastIndexOf('/');
                        string fileName = o.Key.Substring(slashIndex + 1);
                        {
                            CopyObjectRequest request2 = new CopyObjectRequest();
                            request2.WithSourceBucket(StorageInfo.bucket);

                            request2.WithDestinationBucket(StorageInfo.bucket);

                            request2.WithSourceKey(OldPath + fileName);
                            request2.WithDestinationKey(NewPath + fileName);

                            CopyObjectResponse response = client.CopyObject(request2);

                            // A copy whose reply contains <Error> stops the rename. Files already
                            // moved stay under NewPath.
                            if (response.ResponseXml.IndexOf("<Error>") != -1)
                            {
                                result.Reason = "Failed to rename file:" + o.Key;
                                return result;
                            }

                            DeleteObjectRequest delRequest = new DeleteObjectRequest();
                            delRequest.WithBucketName(StorageInfo.bucket);
                            delRequest.WithKey(OldPath + fileName);

                            client.DeleteObject(delRequest);
                        }
                    }

                    //if there is empty folder is not a common prefix;
                    CopyObjectRequest request3 = new CopyObjectRequest();
                    // The marker object at OldPath is copied to NewPath and then deleted. An
                    // <Error> in the copy reply returns before the delete, leaving both the new
                    // files and the old marker in place.
                    request3.WithSourceBucket(StorageInfo.bucket);

                    request3.WithDestinationBucket(StorageInfo.bucket);

                    request3.WithSourceKey(OldPath);
                    request3.WithDestinationKey(NewPath);

                    CopyObjectResponse response3 = client.CopyObject(request3);

                    if (response3.ResponseXml.IndexOf("<Error>") != -1)
                    {
                        result.Reason = "Failed to rename file:" + OldPath;
                        return result;
                    }

                    DeleteObjectRequest delRequest2 = new DeleteObjectRequest();
                    delRequest2.WithBucketName(StorageInfo.bucket);
                    delRequest2.WithKey(OldPath);

                    client.DeleteObject(delRequest2);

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
        /// rename a file or folder
        /// </summary>
        /// <param name="path">file full path</param>
        /// <param name="name">new folder/file name</param>
        /// <returns>result</returns>        
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result Rename(string path, string name)
        {
            // Renames a file or folder inside its parent folder. The new name comes from the
            // URL-decoded x-glad-newname header when given, otherwise from the name query value. A
            // listing with the path as prefix decides whether it is a folder, and folders go to
            // RenameFolder. Files are checked for a free target, copied, confirmed by a second
            // listing, and only then deleted.
            user.Result result = new user.Result();

            string newname = HttpContext.Current.Request.Headers["x-glad-newname"];
            if (string.IsNullOrEmpty(newname) == false)
            {
                name = System.Web.HttpUtility.UrlDecode(newname);
            }

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }

            // From here on, path is the full bucket key, including the user's folder.
            path = GetRealPath(path, StorageInfo);

            // DirCompareString is what a matching common prefix must end with: the last path
            // segment plus "/". For example, path "abc/Documents/Old" gives rename
            // "abc/Documents/" + name and DirCompareString "Old/". A path without a slash keeps
            // DirCompareString as path + "/" and uses the bare name as the rename target.
            string DirCompareString = path + "/"; //avoid fold conflict


            try
            {
                int index = path.LastIndexOf('/');

                string rename = name;

                if (index > 0)
                {
                    rename = path.Substring(0, index + 1) + name;

                    //account for folder rename
                    DirCompareString = path.Substring(index + 1) + "/";
                }

                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    bool dirMove = false;

                    //check wether path is dir
                    ListObjectsRequest listRequest = new ListObjectsRequest();

                    listRequest.WithBucketName(StorageInfo.bucket);
                    listRequest.WithDelimiter("/");
                    // With the bare path as prefix, S3 returns every sibling whose name starts
                    // with it, such as "Old/" and "Older/". The loop below picks out the exact
                    // folder.
                    listRequest.WithPrefix(path);
                    
                    ListObjectsResponse listResponse = client.ListObjects(listRequest);

                    if (listResponse.CommonPrefixes.Count > 0)
                    {
                        foreach (string s in listResponse.CommonPrefixes)
                        {
                            // Prefixes shorter than DirCompareString cannot end with it. A longer
                            // one counts only when the tail matches right after a "/". For
                            // "abc/Documents/Old/" and "Old/", subIndex is 14, first is
                            // "abc/Documents/" and second is "Old/", so it matches. For
                            // "abc/Documents/Older/", first is "abc/Documents/Ol", which does not
                            // end in "/", so it is skipped.
                            if (s.Length < DirCompareString.Length)
                                continue;

                            //compare
                            if (s == DirCompareString)
                            {
                                dirMove = true;
                                break;
                            }

                            int subIndex = s.Length - DirCompareString.Length;
                            string first = s.Substring(0, subIndex);

                            if (first.EndsWith("/") == false)
                            {
                                continue;
                            }

                            string second = s.Substring(subIndex);

                            if (second == DirCompareString)
                            {
                                dirMove = true;
                                break;
                            }

                        }
                    }

                    if (dirMove == true)
                    {
                        // Both paths get a trailing "/", so RenameFolder lists the folder's
                        // contents and treats its marker key as OldPath.
                        string oldPath = path;

                        if (oldPath.EndsWith("/") == false)
                        {
                            oldPath = oldPath + "/";
                        }


                        string newPath = rename;
                        if (newPath.EndsWith("/") == false)
                        {
                            newPath = newPath + "/";
                        }
                        
                        
                        return RenameFolder(StorageInfo, oldPath, newPath);
                    }


                    //need detail check
                    ListObjectsRequest request = new ListObjectsRequest();

                    // For a file, the target must be free. Any object or common prefix that starts
                    // with the new key gives "destination not available". Because this is a prefix
                    // match, an existing "b.txt.bak" also blocks a rename to "b.txt".
                    request.WithBucketName(StorageInfo.bucket);
                    request.WithDelimiter("/");

                    if (dirMove == true)
                    {
                        //fix empty 
                        string oldPath = rename;

                        if (oldPath.EndsWith("/") == false)
                        {
                            oldPath = oldPath + "/";
                            request.WithPrefix(oldPath);
                        }

                    }
                    else
                    {
                        request.WithPrefix(rename);
                    }

                    ListObjectsResponse response2 = client.ListObjects(request);

                    if (response2.CommonPrefixes.Count > 0 || response2.S3Objects.Count > 0)
                    {
                        result.Success = false;
                        result.Reason = "destination not available";
                        return result;
                    }

                    CopyObjectRequest request2 = new CopyObjectRequest();
                    request2.WithSourceBucket(StorageInfo.bucket);

                    request2.WithDestinationBucket(StorageInfo.bucket);

                    if (dirMove == true)
                    {
                        //fix empty 
                        request2.WithSourceKey(path + "/");
                        request2.WithDestinationKey(rename + "/");
                    }
                    else
                    {
                        request2.WithSourceKey(path);
                        request2.WithDestinationKey(rename);
                    }

                    
                    
                    // The copy's reply is not read. Instead, the new key is listed, and an empty
                    // listing returns "rename copy failed" with the source still in place.
                    CopyObjectResponse response = client.CopyObject(request2);

                    //check for existing item
                    request = new ListObjectsRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    request.WithDelimiter("/");
                    request.WithPrefix(rename);
                    
                    response2 = client.ListObjects(request);

                    if (response2.CommonPrefixes.Count == 0 && response2.S3Objects.Count == 0)
                    {
                        result.Success = false;
                        result.Reason = "rename copy failed";
                        return result;
                    }

                    DeleteObjectRequest request3 = new DeleteObjectRequest();
                    request3.WithBucketName(StorageInfo.bucket);

                    if (dirMove == true)
                    {
                        //fix empty 
                        request3.WithKey(path + "/");
                    }
                    else
                    {
                        request3.WithKey(path);
                    }

                    // The source is deleted only after the copy has shown up in the listing. An
                    // exception at any step leaves Success unset with its message as Reason.
                    DeleteObjectResponse response3 = client.DeleteObject(request3);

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
        /// get presign url for file download
        /// wrap the url with DownloadResult object
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>download result with the presigned url</returns>
        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public user.DownloadResult CreateDownloadSession(string path)
        {
            // XML form; both session routes share CreateDownloadSessionCommon.
            return CreateDownloadSessionCommon(path);
        }

        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }

        /// <summary>
        /// Returns a presigned GET URL for the object at the real path, so the client downloads
        /// directly from S3. A missing descriptor gives Forbidden. Any exception while signing
        /// gives BadRequest with the message in StatusDescription and Success false.
        /// </summary>
        user.DownloadResult CreateDownloadSessionCommon(string path)
        {
            user.DownloadResult result = new user.DownloadResult();


            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.StatusCode = HttpStatusCode.Forbidden;
                return result;
            }


            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    // The expiry is now plus 30 minutes, computed in local time and converted to
                    // UTC for the request. A call at 10:00 local time gives a URL valid until
                    // 10:30 local time.
                    TimeSpan expireperiod = new TimeSpan(0, 30, 00);
                    DateTime expires = DateTime.Now.Add(expireperiod);
                    request.WithExpires(expires.ToUniversalTime());

                    request.WithKey(GetRealPath(path, StorageInfo));
                    request.WithProtocol(Protocol.HTTP);
                    request.WithVerb(HttpVerb.GET);

                    // Signing is done locally by the SDK. No request reaches S3 here, so the URL
                    // is issued even for a key that does not exist.
                    string url = client.GetPreSignedURL(request);


                    result.StatusCode = HttpStatusCode.OK;
                    result.Url = url;
                    result.Success = true;

                }
            }
            catch (Exception ex)
            {
                result.StatusCode = HttpStatusCode.BadRequest;
                result.StatusDescription = ex.Message;
                result.Success = false;
            }

            return result;
        }


        /// <summary>
        /// download a file 
        /// the presigned url is returned in the AlternateUrl header
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>null</returns>
        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public System.IO.Stream DownloadFile(string path)
        {
            // Sends no body. On success the presigned GET URL, valid for 30 minutes like the
            // session form, goes into the AlternateUrl response header with status 200, and the
            // client fetches the file from there. A missing descriptor gives Unauthorized with
            // bad_store_config, and an exception gives BadRequest with its message.
            user.Result result = new user.Result();

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = user.FAILED_REASON.bad_store_config.ToString("f");
                return null;
            }


            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    TimeSpan expireperiod = new TimeSpan(0, 30, 00);
                    DateTime expires = DateTime.Now.Add(expireperiod);
                    request.WithExpires(expires.ToUniversalTime());

                    request.WithKey(GetRealPath(path, StorageInfo));
                    request.WithProtocol(Protocol.HTTP);
                    request.WithVerb(HttpVerb.GET);

                    string url = client.GetPreSignedURL(request);


                    WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                    WebOperationContext.Current.OutgoingResponse.Headers.Add("AlternateUrl", url);
                }
            }
            catch (Exception ex)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = ex.Message;
            }


            return null;
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public user.UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            // The session routes are aliases of UploadFile. The u query value is the same
            // user-agent hint UploadFile checks for "html4browser".
            return UploadFile(path, useragent);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public user.UploadResult CreateUploadSession(string path, string useragent)
        {
            // XML form of the same upload session; everything is decided in UploadFile.
            return UploadFile(path, useragent);
        }


        /// <summary>
        /// Prepares the completion step of a multipart upload without calling S3. It signs a POST
        /// to the object key with ?uploadId set to the x-glad-uploadpara value, using the S3
        /// signature version 2 scheme. It then returns the URL, a Date value and an Authorization
        /// value for the client to send. Without an upload id it returns an empty UploadResult.
        /// </summary>
        public user.UploadResult CompletePartUploadFile(string path)
        {
            string arg = HttpContext.Current.Request.Headers["x-glad-uploadpara"];
            user.UploadResult result = new user.UploadResult();

            if (string.IsNullOrEmpty(arg) == true)
                return result;

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Status = HttpStatusCode.Forbidden.ToString();
                return result;
            }

            // AWSSDKUtils.UrlEncode with path mode true keeps "/" between segments. The same
            // encoded key is used in both the signed resource and the returned URL, so they agree.
            string fullpathEncode = AWSSDKUtils.UrlEncode(GetRealPath(path, StorageInfo), true);
            result.NextStep = "s3multipart-part";
            result.Method = "POST";

            result.Meta = new List<user.NamedValue>();

            user.NamedValue meta = new user.NamedValue();
            // The date is UTC in RFC 1123 form ("R"). The exact string is both signed and returned
            // as the Date value, so the client must send it unchanged.
            string date = DateTime.Now.ToUniversalTime().ToString("R");
            meta.Name = "Date";
            meta.Value = date;
            result.Meta.Add(meta);

            string resourcePath = "/" + StorageInfo.bucket + "/" + fullpathEncode + "?uploadId=" + arg;

            // The string to sign is the verb, an empty Content-MD5 line, an empty Content-Type
            // line, the date, and the resource "/bucket/key?uploadId=…". The client's request must
            // therefore carry no Content-MD5, no Content-Type and no x-amz- headers, or S3
            // computes a different signature.
            string unsignedString2 = result.Method + "\n\n\n";
            unsignedString2 += date;
            unsignedString2 += "\n";
            unsignedString2 += resourcePath;

            // HMAC-SHA1 of that string under the secret key, in base64, becomes the signature part
            // of the "AWS key:signature" Authorization value.
            string encodedCanonical = AWSSDKUtils.HMACSign(unsignedString2, StorageInfo.secretkey, new System.Security.Cryptography.HMACSHA1());

            meta = new user.NamedValue();
            meta.Name = "Authorization";
            meta.Value = "AWS " + StorageInfo.accesskey + ":" + encodedCanonical;
            result.Meta.Add(meta);


            // BucketUrl with pathStyle false ends in "/", and the encoded key and the uploadId
            // query are appended to it.
            result.Url = BucketUrl(StorageInfo.bucket, false) + fullpathEncode + "?uploadId=" + arg;

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Signs one part upload as a PUT. up is the x-glad-uploadpara value split on ";", where
        /// field 0 is the part number and field 2 is the upload id. With fewer than three fields it
        /// returns an empty result. For example, "3;x;U1" gives "?partNumber=3&amp;uploadId=U1" in
        /// both the signed resource and the URL.
        /// </summary>
        public user.UploadResult UploadFilePart(string up, string path)
        {
            user.UploadResult result = new user.UploadResult();

            string[] varrgs = up.Split(';');
            if (varrgs.Length < 3)
                return result;


            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Status = HttpStatusCode.Forbidden.ToString();
                return result;
            }

            string fullpathEncode = AWSSDKUtils.UrlEncode(GetRealPath(path, StorageInfo), true);
            result.NextStep = "s3multipart-part";
            result.Method = "PUT";

            result.Meta = new List<user.NamedValue>();

            user.NamedValue meta = new user.NamedValue();
            string date = DateTime.Now.ToUniversalTime().ToString("R");
            meta.Name = "Date";
            meta.Value = date;
            result.Meta.Add(meta);

            // partNumber comes before uploadId, which is the alphabetical order that signature
            // version 2 uses for sub-resources in the canonical resource.
            string resourcePath = "/" + StorageInfo.bucket + "/" + fullpathEncode + "?partNumber=" + varrgs[0] + "&uploadId=" + varrgs[2];

            string unsignedString2 = result.Method + "\n\n\n";
            unsignedString2 += date;
            unsignedString2 += "\n";
            unsignedString2 += resourcePath;

            string encodedCanonical = AWSSDKUtils.HMACSign(unsignedString2, StorageInfo.secretkey, new System.Security.Cryptography.HMACSHA1());

            meta = new user.NamedValue();
            meta.Name = "Authorization";
            meta.Value = "AWS " + StorageInfo.accesskey + ":" + encodedCanonical;
            result.Meta.Add(meta);


            result.Url = BucketUrl(StorageInfo.bucket, false) + fullpathEncode + "?partNumber=" + varrgs[0] + "&uploadId=" + varrgs[2];

            result.Success = true;
            return result;
        }

        /// <summary>
        /// Entry point for the s3multipart capability. When x-glad-uploadpara is present the
        /// request is for a part and goes to UploadFilePart. Otherwise it signs the initiating POST
        /// to key?uploads and returns NextStep "s3multipart". The client starts the upload with S3
        /// itself and sends the upload id back in x-glad-uploadpara for each part and for
        /// completion.
        /// </summary>
        public user.UploadResult MultiPartUploadFile(string path) 
        {
            user.UploadResult result = new user.UploadResult();

            user.NamedValue meta;
            string arg = HttpContext.Current.Request.Headers["x-glad-uploadpara"];

            //this is a part upload?
            if (string.IsNullOrEmpty(arg) == false)
            {
                return UploadFilePart(arg, path);
            }

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Status = HttpStatusCode.Forbidden.ToString();
                return result;
            }

            string fullpathEncode = AWSSDKUtils.UrlEncode(GetRealPath(path, StorageInfo), true);

            result.NextStep = "s3multipart";
            result.Method = "POST";

            result.Meta = new List<user.NamedValue>();

            meta = new user.NamedValue();
            string date = DateTime.Now.ToUniversalTime().ToString("R");
            meta.Name = "Date";
            meta.Value = date;
            result.Meta.Add(meta);

            // "?uploads" is the sub-resource that starts a multipart upload. It is included both
            // in the signed resource and in the URL.
            string resourcePath = "/" + StorageInfo.bucket + "/" + fullpathEncode + "?uploads";

            string unsignedString2 = result.Method + "\n\n\n";
            unsignedString2 += date;
            unsignedString2 += "\n";
            unsignedString2 += resourcePath;

            string encodedCanonical = AWSSDKUtils.HMACSign(unsignedString2, StorageInfo.secretkey, new System.Security.Cryptography.HMACSHA1());


            meta = new user.NamedValue();
            meta.Name = "Authorization";
            meta.Value = "AWS " + StorageInfo.accesskey + ":" + encodedCanonical;
            result.Meta.Add(meta);

            result.Url = BucketUrl(StorageInfo.bucket, false) + fullpathEncode + "?uploads";
            result.Success = true;

            return result;
        }



        /// <summary>
        /// Runs the single-upload flow for a caller that already holds a StorageInfo. It returns
        /// either a presigned PUT URL or a PutObjectCreateSession result, then runs the
        /// duplicate-content lookup for the server's own account. The steps and edge cases match
        /// the non-form branch of UploadFile.
        /// </summary>
        public user.UploadResult CreatePartUploadResponse(user.StorageInfo StorageInfo, string path)
        {
            user.UploadResult result = new user.UploadResult();
            result.IsHomeDirectory = true;

            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    {
                        string responseString = null;
                        
                        GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();

                        request.WithBucketName(StorageInfo.bucket);
                        // The PUT URL expires 4 hours 30 minutes from now; the local time is
                        // converted to UTC for the request.
                        TimeSpan expireperiod = new TimeSpan(4, 30, 00);
                        DateTime expires = DateTime.Now.Add(expireperiod);
                        request.WithExpires(expires.ToUniversalTime());

                        request.WithKey(GetRealPath(path, StorageInfo));
                        request.WithProtocol(Protocol.HTTP);
                        request.WithVerb(HttpVerb.PUT);

                        responseString = client.GetPreSignedURL(request);
                        result.Status = "continue";
                        result.Success = true;


                        // ChunkURL here holds the x-glad-contenttype header. Without it, the
                        // presigned PUT URL goes back in Para as "url" with NextStep
                        // "alternateurl". With it, PutObjectCreateSession builds a new result that
                        // replaces this one, so IsHomeDirectory is set again afterwards.
                        string ChunkURL = WebOperationContext.Current.IncomingRequest.Headers["x-glad-contenttype"];
                        if (string.IsNullOrEmpty(ChunkURL) == true)
                        {
                            result.NextStep = "alternateurl";

                            user.NamedValue url = new user.NamedValue();
                            url.Name = "url";
                            url.Value = responseString;
                            result.Para.Add(url);

                        }
                        else
                        {
                            PutObjectRequest putrequest = new PutObjectRequest();

                            putrequest.WithBucketName(StorageInfo.bucket);

                            putrequest.WithKey(GetRealPath(path, StorageInfo));
                            putrequest.WithContentType(ChunkURL);

                            result = client.PutObjectCreateSession(putrequest);
                            result.IsHomeDirectory = true;


                            // When the session's next step is "direct", Content-Type, Content-MD5
                            // and Date names are looked up in Meta without regard to letter case.
                            // Each one not found is added with an empty value.
                            if (result.Success && result.NextStep == user.NEXT_STEP.direct.ToString("f"))
                            {
                                bool foundType = false;
                                bool foundMd5 = false;
                                bool foundDate = false;

                                foreach (user.NamedValue nv in result.Meta)
                                {
                                    if (nv.Name.ToLower() == "content-type")
                                    {
                                        foundType = true;
                                    }
                                    else
                                    {
                                        if (nv.Name.ToLower() == "content-md5")
                                        {
                                            foundMd5 = true;
                                        }
                                        else
                                        {
                                            if (nv.Name.ToLower() == "date")
                                            {
                                                foundDate = true;
                                            }
                                        }
                                    }
                                }

                                if (foundType == false)
                                {
                                    user.NamedValue nv2 = new user.NamedValue();
                                    nv2.Name = "Content-Type";
                                    nv2.Value = "";
                                    result.Meta.Add(nv2);
                                }

                                if (foundMd5 == false)
                                {
                                    user.NamedValue nv2 = new user.NamedValue();
                                    nv2.Name = "Content-MD5";
                                    nv2.Value = "";
                                    result.Para.Add(nv2);
                                }

                                if (foundDate == false)
                                {
                                    user.NamedValue nv2 = new user.NamedValue();
                                    nv2.Name = "Date";
                                    nv2.Value = "";
                                    result.Meta.Add(nv2);
                                }
                            }

                        }
                    }
                }

                //if configured user default account

                if (StorageInfo.UseDefaultConfigAccout == true)
                {
                    string etag = WebOperationContext.Current.IncomingRequest.Headers["x-glad-etag"];
                    if (etag != null)
                    {
                        string strSize = WebOperationContext.Current.IncomingRequest.Headers["x-glad-size"];
                        long size = 0;
                        long.TryParse(strSize, out size);

                        string scanSize = Utils.GetTallanorSetting("ScanSize");
                        long ScanSizeLimit = 0;
                        long.TryParse(scanSize, out ScanSizeLimit);

                        // For example, with ScanSize 1048576 a 5000000-byte file is looked up and
                        // a 1000-byte file is not. A missing or unparsable ScanSize becomes 0, so
                        // every size qualifies, and a missing x-glad-size also counts as 0.
                        if (size >= ScanSizeLimit)
                        {
                            QuotaLib qlib = new QuotaLib(null);
                            user.Result resultFull = qlib.GetFullPathByEtagSize(etag, size, GetRealPath(path, StorageInfo));
                            if (resultFull.Success == true && string.IsNullOrEmpty(resultFull.Context) == false)
                            {
                                bool found = false;
                                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                                {
                                    try
                                    {
                                        GetObjectMetadataRequest metaRequest = new GetObjectMetadataRequest();
                                        metaRequest.WithBucketName(StorageInfo.bucket);
                                        metaRequest.WithKey(resultFull.Context);

                                        

                                        GetObjectMetadataResponse metaresponse = client.GetObjectMetadata(metaRequest);

                                        // Both the content length and the ETag must match the
                                        // stored object. Exceptions in this block are swallowed,
                                        // so a failed metadata call leaves found false and
                                        // NextStep unchanged.
                                        if (size == metaresponse.ContentLength && etag == metaresponse.ETag)
                                        {
                                            found = true;
                                            CopyObjectRequest request3 = new CopyObjectRequest();
                                            request3.WithSourceBucket(StorageInfo.bucket);

                                            request3.WithDestinationBucket(StorageInfo.bucket);

                                            request3.WithSourceKey(resultFull.Context);
                                            request3.WithDestinationKey(GetRealPath(path, StorageInfo));

                                            client.CopyObject(request3);

                                            result.NextStep = user.NEXT_STEP.nothing.ToString("f");
                                        }

                                    }
                                    catch (Exception)
                                    { 
                                    }
                                }

                                // When no match was confirmed, the QuotaLib entry for this ETag
                                // and size is removed, so the same pair is not offered again.
                                if (found == false)
                                {
                                    qlib.DeleteByEtagSize(etag, size);
                                }
                            }                           
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception sets BadRequest and the message on the HTTP reply, and puts the
                // message into NextStep with Status "fail". Success keeps whatever value was set
                // before the exception.
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
                result.Status = "fail";
                result.NextStep = e.Message;
            }

            return result;
        }

        /// <summary>
        /// create a upload session
        /// </summary>
        /// <param name="path"></param>
        /// <param name="useragent"></param>
        /// <returns></returns>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public user.UploadResult UploadFile(string path, string useragent)
        {
            //Part upload?
            string ChunkURL = HttpContext.Current.Request.Headers["x-glad-uploadcap"];

            // x-glad-uploadcap routes the request. A value containing "s3multipart" goes to
            // MultiPartUploadFile, which covers both initiation and parts, and one containing
            // "s3partcomplete" goes to CompletePartUploadFile; "s3multipart" is tested first. No
            // header, or any other value, takes the single-upload path below.
            if (string.IsNullOrEmpty(ChunkURL) == false &&
                ChunkURL.IndexOf("s3multipart") != -1)
            {
                return MultiPartUploadFile(path);
            }

            //this is a part finish?
            if (string.IsNullOrEmpty(ChunkURL) == false &&
                ChunkURL.IndexOf("s3partcomplete") != -1)
            {
                return CompletePartUploadFile(path);
            }


            // For single uploads the service never receives file data. It returns a presigned PUT
            // URL, browser form fields, or a PutObjectCreateSession result.
            user.UploadResult result = new user.UploadResult();
            result.IsHomeDirectory = true;

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Status = HttpStatusCode.Forbidden.ToString();
                return result;
            }

            long requestLength = WebOperationContext.Current.IncomingRequest.ContentLength;

            if (StorageInfo == null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = user.FAILED_REASON.bad_store_config.ToString("f");
                result.Status = "fail";
                result.Success = false;
                result.NextStep = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }

            try
            {

                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    string responseString = null;
                    
                    GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();

                    request.WithBucketName(StorageInfo.bucket);
                    //both s3 and local client have time lock (overclock); s3 is 15 minutes
                    TimeSpan expireperiod = new TimeSpan(4, 30, 00);
                    // The URL is valid for 4 hours 30 minutes from now, converted to UTC for the
                    // request.
                    DateTime expires = DateTime.Now.Add(expireperiod);
                    request.WithExpires(expires.ToUniversalTime());
                    request.WithKey(GetRealPath(path, StorageInfo));
                    request.WithProtocol(Protocol.HTTP);
                    request.WithVerb(HttpVerb.PUT);

                    responseString = client.GetPreSignedURL(request);
                    result.Status = "continue";
                    result.Success = true;

                    //ie does not support 100-continue
                    if (useragent == "html4browser")
                    {
                        // For "html4browser" the client receives the fields of an S3 browser-based
                        // POST form: action URL, bucket, key, AWSAccessKeyId, acl private,
                        // success_action_redirect, policy and signature. The browser posts the
                        // file straight to S3 with these fields.
                        result.NextStep = "formupload";

                        user.NamedValue action = new user.NamedValue();
                        action.Name = "action";

                        try
                        {
                            // The configured Bucket always gets a path-style action. Any other
                            // bucket gets path style when its presigned URL's host is
                            // s3.amazonaws.com and the virtual-hosted form otherwise. A presigned
                            // URL that cannot be parsed falls back to path style.
                            if (StorageInfo.bucket == Utils.GetTallanorSetting("Bucket"))
                            {
                                action.Value = BucketUrl(StorageInfo.bucket, true);
                            }
                            else
                            {
                                Uri presignedUri = new Uri(responseString);
                                if (presignedUri.Host == "s3.amazonaws.com")
                                {
                                    action.Value = BucketUrl(StorageInfo.bucket, true);
                                }
                                else
                                {
                                    action.Value = BucketUrl(StorageInfo.bucket, false);
                                }
                            }
                        }
                        catch (Exception)
                        {
                            action.Value = BucketUrl(StorageInfo.bucket, true);
                        }


                        result.Para.Add(action);

                        user.NamedValue bucketname = new user.NamedValue();
                        bucketname.Name = "bucket";
                        bucketname.Value = StorageInfo.bucket;
                        result.Para.Add(bucketname);

                        string objectKey = null;

                        user.NamedValue key = new user.NamedValue();
                        key.Name = "key";

                        // The key is the full real path; one trailing "/" is removed, so
                        // "abc/Documents/" becomes "abc/Documents".
                        objectKey = GetRealPath(path, StorageInfo);

                        //must have, otherwise, folder object will be open for public read
                        if (objectKey.EndsWith("/") == true)
                        {
                            objectKey = objectKey.Substring(0, objectKey.Length - 1);
                        }
                        
                        key.Value = objectKey; 

                        result.Para.Add(key);

                        // AWSAccessKeyId, policy and signature together let S3 check the form
                        // without the secret ever reaching the browser.
                        user.NamedValue access = new user.NamedValue();
                        access.Name = "AWSAccessKeyId";
                        access.Value = StorageInfo.accesskey;
                        result.Para.Add(access);


                        user.NamedValue acl = new user.NamedValue();
                        acl.Name = "acl";
                        acl.Value = "private";
                        result.Para.Add(acl);

                        //no content-type, no issue

                        //have content-type, 403 s3 issue
                        string contentType = null;
                        if (string.IsNullOrEmpty(contentType) == false)
                        {
                            user.NamedValue contentTypeNv = new user.NamedValue();
                            contentTypeNv.Name = "Content-Type";
                            contentTypeNv.Value = contentType;
                            result.Para.Add(contentTypeNv);
                        }

                        // S3UploadPolicy is built from the secret, bucket and key, with 30 as its
                        // fourth argument and the content type, which is null here. The policy and
                        // signature fields come from it, and success_redirect is a static value of
                        // that class.
                        S3UploadPolicy env = new S3UploadPolicy(StorageInfo.secretkey, StorageInfo.bucket, objectKey == null ? "" : objectKey, 30, contentType);

                        user.NamedValue finishUrl = new user.NamedValue();
                        finishUrl.Name = "success_action_redirect";
                        finishUrl.Value = S3UploadPolicy.success_redirect;
                        result.Para.Add(finishUrl);

                        user.NamedValue policy = new user.NamedValue();
                        policy.Name = "policy";
                        policy.Value = env.PolicyString;
                        result.Para.Add(policy);

                        user.NamedValue signature = new user.NamedValue();
                        signature.Name = "signature";
                        signature.Value = env.PolicySignature;
                        result.Para.Add(signature);
                    }
                    else
                    {
                        // Clients other than html4browser take the same two ways as in
                        // CreatePartUploadResponse: the presigned URL as "url" with NextStep
                        // "alternateurl" when x-glad-contenttype is absent, or a
                        // PutObjectCreateSession result when it is present.
                        ChunkURL = WebOperationContext.Current.IncomingRequest.Headers["x-glad-contenttype"];
                        if (string.IsNullOrEmpty(ChunkURL) == true)
                        {
                            result.NextStep = "alternateurl";

                            user.NamedValue url = new user.NamedValue();
                            url.Name = "url";
                            url.Value = responseString;
                            result.Para.Add(url);

                        }
                        else
                        {
                            PutObjectRequest putrequest = new PutObjectRequest();

                            putrequest.WithBucketName(StorageInfo.bucket);

                            putrequest.WithKey(GetRealPath(path, StorageInfo));
                            putrequest.WithContentType(ChunkURL);

                            result = client.PutObjectCreateSession(putrequest);
                            result.IsHomeDirectory = true;


                            // The same empty-value entries for Content-Type, Content-MD5 and Date
                            // as in CreatePartUploadResponse are added for the "direct" step.
                            if (result.Success && result.NextStep == user.NEXT_STEP.direct.ToString("f"))
                            {
                                bool foundType = false;
                                bool foundMd5 = false;
                                bool foundDate = false;

                                foreach (user.NamedValue nv in result.Meta)
                                {
                                    if (nv.Name.ToLower() == "content-type")
                                    {
                                        foundType = true;
                                    }
                                    else
                                    {
                                        if (nv.Name.ToLower() == "content-md5")
                                        {
                                            foundMd5 = true;
                                        }
                                        else
                                        {
                                            if (nv.Name.ToLower() == "date")
                                            {
                                                foundDate = true;
                                            }
                                        }
                                    }
                                }

                                if (foundType == false)
                                {
                                    user.NamedValue nv2 = new user.NamedValue();
                                    nv2.Name = "Content-Type";
                                    nv2.Value = "";
                                    result.Meta.Add(nv2);
                                }

                                if (foundMd5 == false)
                                {
                                    user.NamedValue nv2 = new user.NamedValue();
                                    nv2.Name = "Content-MD5";
                                    nv2.Value = "";
                                    result.Para.Add(nv2);
                                }

                                if (foundDate == false)
                                {
                                    user.NamedValue nv2 = new user.NamedValue();
                                    nv2.Name = "Date";
                                    nv2.Value = "";
                                    result.Meta.Add(nv2);
                                }
                            }

                        }
                    }
                }

                //if configured user default account

                if (StorageInfo.UseDefaultConfigAccout == true)
                {
                    // The same ETag and size lookup as in CreatePartUploadResponse. A confirmed
                    // match becomes a copy inside the bucket with NextStep "nothing", and an
                    // unconfirmed one removes the QuotaLib entry.
                    string etag = WebOperationContext.Current.IncomingRequest.Headers["x-glad-etag"];
                    if (etag != null)
                    {
                        string strSize = WebOperationContext.Current.IncomingRequest.Headers["x-glad-size"];
                        long size = 0;
                        long.TryParse(strSize, out size);

                        string scanSize = Utils.GetTallanorSetting("ScanSize");
                        long ScanSizeLimit = 0;
                        long.TryParse(scanSize, out ScanSizeLimit);

                        if (size >= ScanSizeLimit)
                        {
                            QuotaLib qlib = new QuotaLib(null);
                            user.Result resultFull = qlib.GetFullPathByEtagSize(etag, size, GetRealPath(path, StorageInfo));
                            if (resultFull.Success == true && string.IsNullOrEmpty(resultFull.Context) == false)
                            {
                                bool found = false;
                                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                                {
                                    try
                                    {
                                        GetObjectMetadataRequest metaRequest = new GetObjectMetadataRequest();
                                        metaRequest.WithBucketName(StorageInfo.bucket);
                                        metaRequest.WithKey(resultFull.Context);

                                        

                                        GetObjectMetadataResponse metaresponse = client.GetObjectMetadata(metaRequest);

                                        if (size == metaresponse.ContentLength && etag == metaresponse.ETag)
                                        {
                                            found = true;
                                            CopyObjectRequest request3 = new CopyObjectRequest();
                                            request3.WithSourceBucket(StorageInfo.bucket);

                                            request3.WithDestinationBucket(StorageInfo.bucket);

                                            request3.WithSourceKey(resultFull.Context);
                                            request3.WithDestinationKey(GetRealPath(path, StorageInfo));

                                            client.CopyObject(request3);

                                            result.NextStep = user.NEXT_STEP.nothing.ToString("f");
                                        }

                                    }
                                    catch (Exception)
                                    { 
                                    }
                                }

                                if (found == false)
                                {
                                    qlib.DeleteByEtagSize(etag, size);
                                }
                            }                           
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is reported both in the HTTP status and in the result's Status and
                // NextStep.
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
                result.Status = "fail";
                result.NextStep = e.Message;
            }

            return result;
        }

        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public user.BasicFileInfo GetBasicFileInfo(string path)
        {
            // Reads the object's metadata by key to report existence, size, ETag and modification
            // time.
            user.BasicFileInfo result = new user.BasicFileInfo();


            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.bad_store_config.ToString("f");
                return result;
            }


            try
            {
                using (AmazonS3Client client = new AmazonS3Client(StorageInfo.accesskey, StorageInfo.secretkey))
                {
                    GetObjectMetadataRequest request = new GetObjectMetadataRequest();

                    request.WithBucketName(StorageInfo.bucket);

                    request.WithKey(GetRealPath(path, StorageInfo));

                    // A successful metadata call means the key exists; the object body is not
                    // downloaded.
                    GetObjectMetadataResponse response = client.GetObjectMetadata(request);
                    result.Success = true;
                    result.FileExist = true;
                    result.Size = response.ContentLength;
                    result.ETag = response.ETag;
                    // LastModified is copied as the raw Last-Modified header string, not as a
                    // parsed date.
                    result.LastModified = response.Headers["Last-Modified"];
                }

                return result;
            }
            catch (AmazonS3Exception)
            {
                // Every AmazonS3Exception, not only a missing key, is reported as Success true
                // with FileExist false. Other exceptions give Success false with the message as
                // Reason.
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


        /// <summary>
        /// The address of a bucket handed to clients: Amazon's, or path style at the S3 service
        /// that the setting AmazonS3ServiceURL names.
        /// </summary>
        static string BucketUrl(string bucket, bool pathStyle)
        {
            string service = Utils.GetTallanorSetting("AmazonS3ServiceURL");
            if (string.IsNullOrEmpty(service))
                return pathStyle ? "https://s3.amazonaws.com/" + bucket : "https://" + bucket + ".s3.amazonaws.com/";
            return service.TrimEnd('/') + "/" + bucket + (pathStyle ? "" : "/");
        }

        /// <summary>
        /// Returns the ContentLength of the object at the real path, using the caller's client.
        /// When the metadata call throws, it writes the message to Trace and returns 0.
        /// </summary>
        static long HeadFileSize(string path, user.StorageInfo StorageInfo, AmazonS3Client client)
        {
            long ret = 0;

            try
            {
                GetObjectMetadataRequest request = new GetObjectMetadataRequest();

                request.WithBucketName(StorageInfo.bucket);
                request.WithKey(GetRealPath(path, StorageInfo));

                GetObjectMetadataResponse response = client.GetObjectMetadata(request);
                
                ret = response.ContentLength;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                ret = 0;
            }

            return ret;
        }
    }
}
