/*
 * Serves a REST file-system API over an Azure blob container: it lists, creates and removes
 * folders, deletes, renames, moves and inspects files, and hands out download and upload
 * instructions. Every operation reads the storage descriptor from the x-glad-storeconfig header
 * through GetInfoFromHeader, turns the request path into a blob name with GetRequestObjectPath and
 * then GetRealPath, and opens the container with GetAzureContainer or GetAzureClient. Folders
 * exist only as blob-name prefixes, so an empty blob named $$$.$$$ marks a folder that holds
 * nothing else, and listings hide it. Upload requests get back a URL, method and headers, either
 * for a proxy node or for pre-signed Azure block requests, and file bytes never pass through this
 * class. The JSON routes forward to the XML ones, and the class keeps no state on the instance
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;
using System.Text;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
using VelteZo;
using System.Web;
using System.Net;

namespace VelteZo
{
    /// <summary>
    /// A new instance serves each call. The class has no instance fields, so concurrent calls share
    /// nothing but static code. Many methods read HttpContext.Current, which is only set when the
    /// host runs WCF in ASP.NET compatibility mode, so this attribute must keep allowing it.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(
    InstanceContextMode = InstanceContextMode.PerCall,
    ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service1 : IVelteZo, IStorageService2, IStorageService
    {
        /// <summary>
        /// These are the unreserved URL characters plus '%'. UrlEncode copies any byte in this set
        /// unchanged, so an already percent-encoded sequence passes through without being encoded a
        /// second time.
        /// </summary>
        public const string ValidUrlCharacters = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~%";

        /// <summary>
        /// Diagnostic route. It echoes the request URL and the caller's address taken from the WCF
        /// message properties.
        /// </summary>
        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            string str = GetIPAddressString();
            string abs = HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IMelbevexStorage @ " + str;
        }


        /// <summary>
        /// Reads the caller's access token. An absent header gives null. SignupService hands this
        /// value to UserMgmtLib.
        /// </summary>
        private static string GetTokenFromHeader()
        {
            string token;
            token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];

            return token;
        }

        /// <summary>
        /// Reads the system token. SignupService and GetInfoFromHeader pass it to
        /// AccessTicket.CheckSystemToken, which decides whether the caller may act on the server's
        /// own storage account.
        /// </summary>
        private static string GetSysTokenFromHeader()
        {
            string token;
            token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];

            return token;
        }


        /// <summary>
        /// Builds a storage descriptor for a new user and returns it as XML in Result.Context. The
        /// caller either supplies its own account keys or gets a fresh folder in the server's
        /// account. Only callers that pass the system-token check get past the first step.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
            user.Result result = new user.Result();

            string SysToken = GetSysTokenFromHeader();

            // A bad or missing system token stops the call before the user service is contacted or
            // any folder is created.
            if (user.AccessTicket.CheckSystemToken(SysToken) == false)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.SYSTEMTOKEN_INVALID.ToString();

                return result;
            }
                            
            string accessToken = GetTokenFromHeader();

            // An empty domain user is replaced by "." before it is passed to User_GetMeta.
            if (string.IsNullOrEmpty(DomainUser))
                DomainUser = ".";

            string url = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            // Cuts the request URL back to its last slash so that it names the service base. For
            // example, a call to .../svc/signupservice yields .../svc/, which later becomes the
            // descriptor's Endpoint.
            int i = url.LastIndexOf("/");

            if (i > 0)
                url = url.Substring(0, i + 1);


            UserMgmtLib publicUserMgmt = new UserMgmtLib(WcfEndPoint);
            publicUserMgmt.x_glad_token = accessToken;

            user.MetaResult serviceMetaData = publicUserMgmt.User_GetMeta(DomainUser, user.Common.HomeStorageServiceString,
            "service_storage");

            // The metadata lookup's failure reason is passed through unchanged, and Success is not
            // set on this path.
            if (serviceMetaData.Success == false)
            {
                
                result.Reason = serviceMetaData.Reason;
                return result;
            }

            string context = serviceMetaData.Reason;

            SignupInfo si = new SignupInfo();
            si.fromXml(Descriptor);

            user.VelteZoDescriptor gsd = null;
            // Bring-your-own-account: the caller's keys, bucket and folder are copied into the
            // descriptor as they are and returned to it.
            if (si.BringOwnAccount == true)
            {
                gsd = new user.VelteZoDescriptor();
                gsd.AccessKeyId = si.AccessKeyId;
                gsd.SecretKey = si.SecretKey;
                gsd.Bucket = si.Bucket;
                gsd.Folder = si.Folder;

                user.StorageInfo gsInfo = new user.StorageInfo();
                gsInfo.GSD = gsd;
            }
            else
            {
                gsd = new user.VelteZoDescriptor();

                // Server-account path: each signup gets its own folder named by a new GUID, and
                // three folders are created under it with the server's credentials from settings.
                string fol = System.Guid.NewGuid().ToString();

                string accessKey = Utils.GetTallanorSetting("AzureAccessKey");

                string secret = Utils.GetTallanorSetting("AzureSecret");

                string bucket = Utils.GetTallanorSetting("AzureBucket");


                user.VelteZoDescriptor gsdBase = new user.VelteZoDescriptor();
                gsdBase.AccessKeyId = accessKey;
                gsdBase.SecretKey = secret;
                gsdBase.Bucket = bucket;


                user.StorageInfo gsInfo = new user.StorageInfo();
                gsInfo.GSD = gsdBase;

                //Create Folder inside 
                MkdirInternal(fol, gsInfo);
                // Each MkdirInternal call writes a $$$.$$$ marker under its prefix, so the
                // subfolders appear in Dir even while empty.
                MkdirInternal(fol + "/Documents", gsInfo);
                MkdirInternal(fol + "/Pictures", gsInfo);


                // The returned descriptor carries the "*azure" marker in place of real keys, and
                // its secret and bucket are null, so the server credentials never leave in
                // Context. GetInfoFromHeader swaps the marker back for the settings on later
                // calls.
                gsd.AccessKeyId = "*azure";
                gsd.SecretKey = null;
                gsd.Bucket = null;
                gsd.Folder = fol;

            }

            gsd.ServiceType = 9;
            // The base URL computed above is stored so that clients send later requests to this
            // same service.
            gsd.Endpoint = url;

            // A descriptor without a service GUID falls back to the Azure plugin GUID.
            if (si.ServiceGuid == Guid.Empty)
                si.ServiceGuid = user.Common.AzurePlugin;

            gsd.Guid = si.ServiceGuid.ToString();

            string str = gsd.toXml();

            
            result.Context = str;
            result.Success = true;

            return result;
        }

        /// <summary>
        /// Only logs the request and returns a new Result without setting any of its fields.
        /// </summary>
        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public user.Result CancelService(string Token, string DomainUser, string License)
        {
            Utils.log("Cancel Service Request");
            
            return new user.Result();
        }

        /// <summary>
        /// Picks the object path for a request. A non-empty x-glad-altpath header is URL-decoded
        /// and wins over the path taken from the URI. Either way, one leading slash is removed. For
        /// example, a header "%2FDocs%2Fa.txt" decodes to "/Docs/a.txt" and is returned as
        /// "Docs/a.txt". A path that starts with two slashes keeps one of them.
        /// </summary>
        private string GetRequestObjectPath(string DefaultPath)
        {
            string decTest = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);

            if (string.IsNullOrEmpty(decTest) == false)
            {
                if (decTest.StartsWith("/"))
                {
                    decTest = decTest.Substring(1);
                }
                return decTest;
            }

            if ((DefaultPath != null) && (DefaultPath.StartsWith("/")))
            {
                DefaultPath = DefaultPath.Substring(1);
            }

            return DefaultPath;
        }

        /// <summary>
        /// Diagnostic route. It returns the catch-all path segment and the folder flag as text.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value, folder);
        }

        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            string str = GetIPAddressString();
            string abs = HttpContext.Current.Request.Url.AbsoluteUri;
            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(azure stor) @ " + str;
        }

        /// <summary>
        /// Returns the caller's IP address from the RemoteEndpointMessageProperty of the current
        /// WCF message.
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
        /// JSON form of Dir with the same parameters and result.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public user.DirResult JsonDir(string path, bool folderonly)
        {
            return Dir(path, folderonly);
        }

        /// <summary>
        /// Places a path inside the storage info's folder and collapses "//" into "/". For example,
        /// with folder "abc", the path "/Docs" becomes "abc//Docs" and then "abc/Docs". With no
        /// info or an empty folder, the path is returned unchanged.
        /// </summary>
        internal static string GetRealPath(string path, user.StorageInfo info)
        {
            if ((info != null) && (string.IsNullOrEmpty(info.folder) == false))
            {
                path = info.folder + "/" + path;
                path = path.Replace("//", "/");
                return path;
            }

            return path;
        }

        /// <summary>
        /// Turns the x-glad-storeconfig header into storage info. It returns null when the header
        /// is absent, or when the descriptor uses the server's account without a valid system
        /// token. Every caller treats null as missing credentials.
        /// </summary>
        private user.StorageInfo GetInfoFromHeader()
        {
            user.StorageInfo StorageInfo = new user.StorageInfo();
            string xml = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];
            if (xml == null)
            {
                return null;
            }

            user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
            gsd.fromXml(xml);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if (gsd.AccessKeyId == "*azure" && user.AccessTicket.CheckSystemToken(GetSysTokenFromHeader()) == false)
            {
                // A descriptor that names the server's account is refused unless the system token
                // is valid, so a client cannot borrow the server keys by sending the "*azure"
                // marker.
                return null;
            }


            // The marker is replaced with the server's key, secret and bucket from settings. The
            // descriptor's Folder is left as the client sent it.
            if (gsd.AccessKeyId == "*azure")
            {
                string accessKey = Utils.GetTallanorSetting("AzureAccessKey");

                string secret = Utils.GetTallanorSetting("AzureSecret");

                string bucket = Utils.GetTallanorSetting("AzureBucket");

                gsd.AccessKeyId = accessKey;
                gsd.SecretKey = secret;
                gsd.Bucket = bucket;
            }

            StorageInfo.GSD = gsd;

            return StorageInfo;
        }

        /// <summary>
        /// Lists the direct children of a folder. Subfolders come first, then files unless
        /// folderonly is set. It returns CREDENTIALS_MISSING when GetInfoFromHeader yields nothing.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.DirResult Dir(string path, bool folderonly)
        {
            path = GetRequestObjectPath(path);

            user.DirResult result = new user.DirResult();

            // GetRequestObjectPath has already removed one leading slash, so this removes a second
            // one when present.
            if ((path != null) && (path.StartsWith("/") == true))
            {
                path = path.Substring(1);
            }


            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result;
            }

            string test = WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            string maxKeys = WebOperationContext.Current.IncomingRequest.Headers["max-keys"];

            int maxKeysInt = 0;
            int.TryParse(maxKeys, out maxKeysInt);

            CloudBlobContainer container = GetAzureContainer(StorageInfo);

            IEnumerable<IListBlobItem> enu;

            string absPathToPositionCompare = "";

            string repPath = path;

            // repPath keeps the client-relative path for result.Path, while path now holds the
            // full blob prefix including the storage folder.
            path = GetRealPath(path, StorageInfo);

            // The whole container is listed only when there is no folder and no path. With a
            // folder set, GetRealPath always returns at least "folder/".
            if (string.IsNullOrEmpty(path))
            {
                enu = container.ListBlobs();

                result.IsTruncated = false;
            }
            else
            {
                string prefix = path;

                // The trailing slash makes the directory reference cover only blobs inside this
                // folder, not siblings whose names merely start with the same text.
                if (path.EndsWith("/") == false)
                    prefix = prefix + "/";

                CloudBlobDirectory dir = container.GetDirectoryReference(prefix);

                // The directory's own URI path is kept so that the loop can skip an entry that
                // stands for the listed folder itself.
                absPathToPositionCompare = dir.Uri.AbsolutePath;

                enu = dir.ListBlobs();

                result.IsTruncated = false;
            }

            result.Path = repPath;
            result.Contents = new List<user.FileNode>();

            foreach (IListBlobItem item in enu)
            {
                //It's a Dir
                if (item as CloudBlobDirectory != null)
                {
                    // Skips the entry whose URI equals the listed directory, so a folder never
                    // appears as its own child.
                    if (absPathToPositionCompare == item.Uri.AbsolutePath)
                        continue;
                                   
                    // '+' is swapped to ':' before decoding and swapped back after, so UrlDecode
                    // cannot turn a '+' into a space. For example, "/c/a+b%20c/" becomes "/c/a+b
                    // c/", and after the trailing slash is trimmed and the last segment taken, the
                    // result is "a+b c".
                    string decName = HttpUtility.UrlDecode(item.Uri.AbsolutePath.Replace('+', ':'));

                    decName = decName.Replace(':', '+');
                    
                    if (decName.EndsWith("/"))
                    {
                        decName = decName.Substring(0, decName.Length - 1);
                    }
                    
                    // Keeps only the last path segment as the folder's display name.
                    int i = decName.LastIndexOf("/");
                    
                    if (i >= 0)
                    {                        
                        decName = decName.Substring(i+1);
                    }
                    
                    user.FileNode dirNode = new user.FileNode(decName);

                    dirNode.IsFolder = true;


                    // Entries whose derived name is empty are not added to the listing.
                    if (string.IsNullOrEmpty(dirNode.Key) == false)
                        result.Contents.Add(dirNode);
                }
            }


            // A folder-only listing returns here, before the second pass over the listing that
            // collects files.
            if (folderonly == true)
            {
                result.Success = true;
                return result;
            }


            // Second pass over the same listing. Directories were handled above and are skipped
            // here.
            foreach (IListBlobItem item in enu)
            {
                if (item as CloudBlobDirectory != null)
                    continue;

                CloudBlob file = item as CloudBlob;

                user.FileNode node = new user.FileNode();

                // The node key is the part of the blob name after its last slash.
                string decPath = file.Name;
                int pos = decPath.LastIndexOf("/");
                if (pos >= 0)
                {
                    decPath = decPath.Substring(pos + 1);
                }

                // A zero-length blob whose name ends in "/" yields an empty key and is left out.
                if ((decPath.Length == 0) && (file.Properties.Length == 0))
                    continue;
                
                node.ETag = file.Properties.ETag;
                node.Key = decPath;

                // The modification time is converted to the server's local time and formatted with
                // the server culture.
                node.LastModified = file.Properties.LastModifiedUtc.ToLocalTime().ToString();

                node.Size = file.Properties.Length;
                node.IsFolder = false;

                //Hide it
                if ((node.Size == 0) && (node.Key == "$$$.$$$"))
                    continue;

                // Reached only by real files, because the zero-length $$$.$$$ folder marker was
                // skipped just above.
                result.Contents.Add(node);
            }

            result.Success = true;

            return result;
        }


        /// <summary>
        /// The storage info's access key is used as the account name and its secret as the account
        /// key. The account talks HTTPS because of the true argument, and the bucket names the
        /// container. This builds references only and sends no request.
        /// </summary>
        public static CloudBlobContainer GetAzureContainer(user.StorageInfo StorageInfo)
        {
            StorageCredentialsAccountAndKey ss = new StorageCredentialsAccountAndKey(StorageInfo.accesskey, StorageInfo.secretkey);

            CloudStorageAccount account = new CloudStorageAccount(ss, true);

            CloudBlobClient client = account.CreateCloudBlobClient();

            CloudBlobContainer container = client.GetContainerReference(StorageInfo.bucket);

            return container;
        }

        /// <summary>
        /// Same credentials and HTTPS account as GetAzureContainer, but it returns the client.
        /// Rename, MoveFile and MoveFolderFiles need the client for prefix listings across the
        /// container.
        /// </summary>
        public static CloudBlobClient GetAzureClient(user.StorageInfo StorageInfo)
        {
            StorageCredentialsAccountAndKey ss = new StorageCredentialsAccountAndKey(StorageInfo.accesskey, StorageInfo.secretkey);

            CloudStorageAccount account = new CloudStorageAccount(ss, true);

            CloudBlobClient client = account.CreateCloudBlobClient();
            return client;
        }

        /// <summary>
        /// Creates a folder after checking credentials. The work is done by MkdirInternal, which
        /// SignupService also calls directly.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MkDir(string path)
        {
            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                user.Result result1 = new user.Result();
                result1.Success = false;
                result1.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result1;
            }

            return MkdirInternal(path, StorageInfo);
        }

        /// <summary>
        /// Creates a folder by writing an empty $$$.$$$ blob under its prefix. For example, folder
        /// "abc" and path "Docs" give the blob "abc/Docs/$$$.$$$". An empty path succeeds without
        /// doing anything. A prefix that already holds any blob fails with ALREADY_EXIST. An
        /// exception sets only Reason and leaves Success unset.
        /// </summary>
        public static user.Result MkdirInternal(string path, user.StorageInfo StorageInfo )
        {
            user.Result result = new user.Result();

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    result.Success = true;
                    return result;
                }

                string prefix = GetRealPath(path, StorageInfo);

                if (prefix.EndsWith("/") == false)
                    prefix = prefix + "/";

                CloudBlobContainer container = GetAzureContainer(StorageInfo);

                CloudBlobDirectory dir = container.GetDirectoryReference(prefix);


                // A page size of one is enough to tell whether anything already exists under the
                // prefix.
                ResultSegment<IListBlobItem> rr = dir.ListBlobsSegmented(1, null, null);

                if (rr != null)
                {                
                    if (rr.Results != null)
                    {
                        foreach (IListBlobItem lb in rr.Results)
                        {
                            result.Success = false;
                            result.Reason = user.FAILED_REASON.ALREADY_EXIST.ToString("f");
                            return result;
                        }

                    }
                }

                // The marker is the only thing that makes an empty folder visible. Dir hides it by
                // its name and zero size.
                CloudBlockBlob blob = dir.GetBlockBlobReference("$$$.$$$");
                blob.UploadText("");

                result.Success = true;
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
            return MkDir(path);
        }

        /// <summary>
        /// Removes a flat folder by deleting the blobs directly inside it. An empty path is refused
        /// with CURRENT_HOME_FOLDER_REMOVE, so the home folder itself cannot be deleted through
        /// this route.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result RmDir(string path)
        {
            path = GetRequestObjectPath(path);

            user.Result result = new user.Result();
            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result;
            }

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    result.Success = false;
                    result.Reason = user.FAILED_REASON.CURRENT_HOME_FOLDER_REMOVE.ToString("f");
                    return result;
                }

                path = GetRealPath(path, StorageInfo);

                CloudBlobContainer container = GetAzureContainer(StorageInfo);

                CloudBlobDirectory dir = container.GetDirectoryReference(path);

                string absPath = dir.Uri.AbsolutePath;

                // This counter limits deletions per call. The 100th deletion brings it to zero, so
                // the call returns SERVICE_REQUEST_FAILED_TOO_MANY_FILES after 100 blobs have
                // already been removed.
                int percentRemove = 100;

                IEnumerable<IListBlobItem> enu = dir.ListBlobs();

                //First check for inner  folders
                foreach (IListBlobItem item in enu)
                {
                    
                    // Any subdirectory other than the folder itself makes the call fail with
                    // FOLDER_STRUCTURE_NOT_SUPPORTED before anything is deleted, so nested folders
                    // are never partly removed.
                    CloudBlobDirectory subdir = item as CloudBlobDirectory;

                    if (subdir != null)
                    {
                        if (subdir.Uri.AbsolutePath != absPath)
                        {
                            result.Success = false;
                            result.Reason = user.FAILED_REASON.FOLDER_STRUCTURE_NOT_SUPPORTED.ToString("f");
                            return result;
                        }
                    }

                }

                //Second remove the files
                foreach (IListBlobItem item in enu)
                {
                    // The listing is enumerated a second time here. Every blob, the $$$.$$$ marker
                    // included, is deleted, which also makes the folder vanish from Dir.
                    CloudBlob file = item as CloudBlob;

                    if (file != null)
                    {
                        file.DeleteIfExists();
                        percentRemove--;

                        if (percentRemove <= 0)
                        {
                            result.Success = false;
                            result.Reason = user.FAILED_REASON.SERVICE_REQUEST_FAILED_TOO_MANY_FILES.ToString("f");
                            return result;
                        }
                    }
                }

                result.Success = true;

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
        /// Deletes one blob. DeleteIfExists lets a missing blob still count as success. Storage
        /// errors set only Reason.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result DeleteFile(string path)
        {
            user.Result result = new user.Result();
            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");

                return result;
            }

            path = GetRealPath(path, StorageInfo);

            try
            {
                CloudBlobContainer container = GetAzureContainer(StorageInfo);

                CloudBlob blob = container.GetBlobReference(path);
                blob.DeleteIfExists();

                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }

        /// <summary>
        /// JSON form of DeleteFile.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonDeleteFile(string path)
        {
            return DeleteFile(path);
        }


        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.Result JsonRename(string path, string name)
        {
            return Rename(path, name);
        }

        /// <summary>
        /// Renames a file or an empty folder in place by copying or re-marking it under a sibling
        /// name. The x-glad-newname header, URL-decoded, overrides the name query parameter.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result Rename(string path, string name)
        {
            user.Result result = new user.Result();

            string hn =HttpContext.Current.Request.Headers["x-glad-newname"];

            if (string.IsNullOrEmpty(hn) == false)
            {
                name = HttpUtility.UrlDecode(hn);
            }

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result;
            }
            
            
            path = GetRealPath(path, StorageInfo);
            string Path2 = path+"/";

            try
            {
                // The new name replaces the last segment. For example, "abc/Docs/a.txt" with name
                // "b.txt" gives i = 8 and path2 "abc/Docs/b.txt", and Path2 becomes "a.txt/". When
                // there is no slash past position 0, path2 is the bare name and Path2 stays path +
                // "/".
                int i = path.LastIndexOf('/');


                string path2 = name;


                if (i > 0)
                {
                    path2 = path.Substring(0, i + 1) + name;
                    Path2 = path.Substring(i + 1) + "/";
                }


                CloudBlobClient blobClient = GetAzureClient(StorageInfo);
                CloudBlobContainer container = blobClient.GetContainerReference(StorageInfo.bucket);


                bool isDir = false;

                // Lists the container by the source prefix and looks for a directory entry that
                // matches the source. Such an entry is how a folder is told apart from a file.
                IEnumerable<IListBlobItem> enu = blobClient.ListBlobsWithPrefix(StorageInfo.bucket + "/" + path);

                foreach (IListBlobItem bi in enu)
                {
                    CloudBlobDirectory bd = bi as CloudBlobDirectory;

                    if (bd == null)
                        continue;

                    string s = HttpUtility.UrlDecode(bd.Uri.AbsolutePath);


                    // The container's own path: "/bucket" at Azure, "/account/bucket" at a path-style endpoint.
                    if (s.Length > container.Uri.AbsolutePath.Length + 1)
                    {
                        // For example, with a container path of "/bucket", "/bucket/abc/Docs/" is
                        // cut to "abc/Docs/", which matches path + "/" and marks the source as a
                        // folder.
                        s = s.Substring(container.Uri.AbsolutePath.Length + 1);
                    }

                    if ((s == path ) || (s == Path2) || (s == (path + "/")))
                    {
                        isDir = true;
                        break;
                    }

                }


                //verify that the target doesn't exist 
                string path2dir = "";

                // For a folder, up to five entries under the source are examined. Any subfolder
                // other than the folder itself, or any blob other than the marker, fails the call
                // with TARGET_ALREADY_EXIST, so only folders that hold nothing but the marker can
                // be renamed.
                if (isDir == true)
                {
                    path2dir = path;

                    if (path2dir.EndsWith("/") == false)
                    {
                        path2dir = path2dir + "/";
                    }


                    CloudBlobDirectory dir = container.GetDirectoryReference(path2dir);

                    string absPath = dir.Uri.AbsolutePath;


                    ResultSegment<IListBlobItem> rr = dir.ListBlobsSegmented(5, null, null);

                    foreach (IListBlobItem lb in rr.Results)
                    {
                        CloudBlobDirectory bd = lb as CloudBlobDirectory;

                        if (bd != null)
                        {
                            if (bd.Uri.AbsolutePath == absPath)
                                continue;

                            result.Success = false;
                            result.Reason = user.FAILED_REASON.TARGET_ALREADY_EXIST.ToString();
                            return result;
                        }


                        CloudBlob blobFile = lb as CloudBlob;

                        if (blobFile != null)
                        {
                            if (blobFile.Name.EndsWith("$$$.$$$"))
                                continue;

                            if (blobFile.Uri.AbsolutePath == absPath)
                                continue;

                            result.Success = false;
                            result.Reason = user.FAILED_REASON.TARGET_ALREADY_EXIST.ToString();
                            return result;

                        }
                    }

                }

                // A folder target must be empty. Even one entry under the new prefix stops the
                // rename.
                if (isDir == true)
                {
                    string path2target = path2;

                    if (path2target.EndsWith("/") == false)
                    {
                        path2target = path2target + "/";
                    }

                    CloudBlobDirectory dir = container.GetDirectoryReference(path2target);

                    ResultSegment<IListBlobItem> rr = dir.ListBlobsSegmented(2, null, null);

                    foreach (IListBlobItem lb in rr.Results)
                    {
                        result.Success = false;
                        result.Reason = user.FAILED_REASON.TARGET_ALREADY_EXIST.ToString();
                        return result;
                    }
                }
                else
                {
                    //File
                    CloudBlob blobTarget = container.GetBlobReference(path2);

                    try
                    {
                        // A successful FetchAttributes means the target file already exists, so
                        // the call returns ALREADY_EXIST. Any exception, not only a missing blob,
                        // is swallowed and the rename goes ahead.
                        blobTarget.FetchAttributes();

                        result.Success = false;
                        result.Reason = user.FAILED_REASON.ALREADY_EXIST.ToString("f");
                        return result;


                    }
                    catch (Exception)
                    {
                    }
                }


                //The folder is to be created with an empty file 
                if (isDir == true)
                {
                    // The target folder comes into being by writing its marker, since the source
                    // held only its marker and nothing needs copying.
                    CloudBlob blobTargetEmpty = container.GetBlobReference(path2 + "/$$$.$$$");
                    blobTargetEmpty.UploadText("");


                    //Remove the empty files of the source folder
                    path2dir = path;

                    // Zero-length blobs under the source prefix, which means its marker, are
                    // deleted next, so the old folder disappears from listings.
                    if (path2dir.EndsWith("/") == false)
                    {
                        path2dir = path2dir + "/";
                    }

                    CloudBlobDirectory dir = container.GetDirectoryReference(path2dir);

                    string absPath = dir.Uri.AbsolutePath;

                    ResultSegment<IListBlobItem> rr = dir.ListBlobsSegmented(5, null, null);

                    foreach (IListBlobItem lb in rr.Results)
                    {
                        CloudBlob b = lb as CloudBlob;

                        if (b != null)
                        {
                            if ((b.Properties.Length == 0) )
                            {
                                b.DeleteIfExists();
                            }
                        }
                    }


                    // Also removes a zero-length blob named exactly "path/" if one exists. Errors
                    // here are ignored because the rename has already taken effect.
                    CloudBlob blobTarget = container.GetBlobReference(path2dir);

                    try
                    {
                        blobTarget.FetchAttributes();

                        if (blobTarget.Properties.Length == 0)
                        {
                            blobTarget.DeleteIfExists();
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                else
                {
                    //Target File
                    CloudBlob blob = container.GetBlobReference(path2);

                    // A file is renamed by a server-side copy. The source is deleted only after
                    // the copy and the attribute fetch succeed, so a failure there leaves the
                    // source in place.
                    CloudBlob blobSrc = container.GetBlobReference(path);
                    blob.CopyFromBlob(blobSrc);

                    blob.FetchAttributes();
                    blobSrc.DeleteIfExists();
                }
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }


        /// <summary>
        /// XML route for a signed download URL. The work is done in CreateDownloadSessionCommon.
        /// </summary>
        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public user.DownloadResult CreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }

        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public user.DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }


        /// <summary>
        /// Returns a read-only shared-access URL for the blob, so the client downloads directly
        /// from storage. Missing credentials give Forbidden, and any exception gives BadRequest
        /// with its message. Both are reported in the result, not in the HTTP response.
        /// </summary>
        private user.DownloadResult CreateDownloadSessionCommon(string path)
        {
            user.DownloadResult result = new user.DownloadResult();

            path = GetRequestObjectPath(path);


            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.StatusCode = System.Net.HttpStatusCode.Forbidden;
                return result;
            }

            try
            {
                CloudBlobContainer container = GetAzureContainer(StorageInfo);

                path = GetRealPath(path, StorageInfo);
                CloudBlob blob = container.GetBlobReference(path);



                SharedAccessPolicy policy = new SharedAccessPolicy();
                policy.Permissions = SharedAccessPermissions.Read;

                // The start time is set ten minutes in the past so that a storage server whose
                // clock runs slightly behind still accepts the signature. The URL stays valid
                // until forty minutes from now.
                policy.SharedAccessStartTime = DateTime.UtcNow.AddMinutes(-10);

                policy.SharedAccessExpiryTime = DateTime.UtcNow.AddMinutes(40);

                StringBuilder signedUrl = new StringBuilder(blob.Uri.AbsoluteUri + blob.GetSharedAccessSignature(policy));

                result.StatusCode = System.Net.HttpStatusCode.OK;

                result.Url = signedUrl.ToString();
                result.Success = true;
            }
            catch (Exception e)
            {
                result.StatusCode = System.Net.HttpStatusCode.BadRequest;
                result.StatusDescription = e.Message;
                result.Success = false;
            }

            return result;
        }

        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {
            user.Result result = new user.Result();
            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                // Unlike most routes, missing credentials here set the HTTP status on the response
                // itself, 401 with the reason as description, and the body is null.
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.Unauthorized;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return null;
            }

            return null;
        }








        /// <summary>
        /// JSON and XML upload-session routes both forward to UploadFile unchanged.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}",
            BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public user.UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}",
            BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public user.UploadResult CreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// Formats a time in RFC 1123 form with the "R" pattern, which always writes GMT.
        /// </summary>
        internal static string ConvertDateTimeToHttpString(DateTime dateTime)
        {
            return dateTime.ToString("R");
        }

        /// <summary>
        /// Percent-encodes the UTF-8 bytes of the string. A byte found in the allowed set is copied
        /// as a character, and any other byte becomes %XX in upper-case hex. In path mode '/' and
        /// ':' are allowed too. For example, "a b/é" gives "a%20b/%C3%A9".
        /// </summary>
        public static string UrlEncode(string data, bool path)
        {
            StringBuilder encoded =
                new StringBuilder(data.Length * 2);

            string unreservedReserved =
                ValidUrlCharacters +
                ((path) ? "/:" : "");

            foreach (char symbol in System.Text.Encoding.UTF8.GetBytes(data))
            {
                if (unreservedReserved.IndexOf(symbol) != -1)
                {
                    encoded.Append(symbol);
                }
                else
                {
                    encoded.Append("%").Append(
                        string.Format("{0:X2}", (int)symbol));
                }
            }

            return encoded.ToString();
        }

        /// <summary>
        /// Encodes a blob URI or path in path mode, so slashes survive. The same encoding goes into
        /// both the request URL and the signed resource, which must match for the signature to
        /// verify.
        /// </summary>
        private static string AzureEncodeString(string s)
        {
            return Service1.UrlEncode(s, true).Replace("&", "&amp;");
        }

        /// <summary>
        /// Prepares the Put Block List request that commits the uploaded blocks. The URL, method,
        /// x-ms-date and a SharedKey Authorization header are computed here with the account key,
        /// so the client can send the request without ever holding the key.
        /// </summary>
        public user.UploadResult CompletePartUploadFile(string path)
        {
            user.UploadResult result = new user.UploadResult();
            
            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Status = System.Net.HttpStatusCode.Forbidden.ToString();                
                return result;
            }


            path = GetRealPath(path, StorageInfo);

            CloudBlobContainer container = GetAzureContainer(StorageInfo);

            CloudBlob blob = container.GetBlobReference(path);


            result.NextStep = "azuremultipart-part";
            result.Method = "PUT";

            result.Url = AzureEncodeString(blob.Attributes.Uri.ToString()) + "?comp=blocklist";
            result.Meta = new List<user.NamedValue>();


            user.NamedValue nv = new user.NamedValue();


            // The same date string goes into the x-ms-date header and into the signed string. If
            // the two differed, storage would reject the signature.
            string dt = DateTime.Now.ToUniversalTime().ToString("R");


            nv.Name = "x-ms-date";
            nv.Value = dt;

            result.Meta.Add(nv);

            // The string to sign lists the verb, an empty Content-MD5, the content type, an empty
            // Date line, the x-ms-date header and then the resource. The client must send exactly
            // "application/xml; charset=utf-8" as its content type.
            string canonicalizedString = result.Method + "\n\napplication/xml; charset=utf-8\n\n" ;
            canonicalizedString += "x-ms-date:" + dt + "\n";

            canonicalizedString += "/" + container.ServiceClient.Credentials.AccountName + "/" + container.Name + "/" + AzureEncodeString(path) + "?comp=blocklist";

            // ComputeHmac signs with the account key held by the credentials built in
            // GetAzureContainer.
            string sig = container.ServiceClient.Credentials.ComputeHmac(canonicalizedString);

            nv = new user.NamedValue();
            nv.Name = "Authorization";

            nv.Value = "SharedKey " + container.ServiceClient.Credentials.AccountName + ":" + sig;

            result.Meta.Add(nv);


            result.Success = true;
            
            return result;
        }


        /// <summary>
        /// Prepares one Put Block request. The upload parameter header is split on ';' and must
        /// give at least two fields, or an empty result comes back. The first field is appended to
        /// the URL as the block id without further encoding.
        /// </summary>
        public user.UploadResult UploadFilePart(string up, string path)
        {
            user.UploadResult result = new user.UploadResult();

            string str = up;

            string[] inHeaders = str.Split(new char[] { ';' });

            if (inHeaders.Length < 2)
                return result;


            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Status = System.Net.HttpStatusCode.Forbidden.ToString();
                return result;
            }


            path = GetRealPath(path, StorageInfo);

            CloudBlobContainer container = GetAzureContainer(StorageInfo);

            CloudBlob blob = container.GetBlobReference(path);


            result.NextStep = "azuremultipart-part";
            result.Method = "PUT";

            result.Url = AzureEncodeString(blob.Attributes.Uri.ToString()) + "?comp=block&blockid=" + inHeaders[0];
            result.Meta = new List<user.NamedValue>();

            user.NamedValue nv = new user.NamedValue();


            string dt = DateTime.Now.ToUniversalTime().ToString("R");

            nv.Name = "x-ms-date";
            nv.Value = dt;
            result.Meta.Add(nv);

            // No content type is signed for a block, so the client must send the block without a
            // Content-Type header for the signature to match.
            string canonicalizedString = result.Method + "\n\n\n\n";
            canonicalizedString += "x-ms-date:" + dt + "\n";

            canonicalizedString += "/" + container.ServiceClient.Credentials.AccountName + "/" + container.Name + "/" + AzureEncodeString(path) + "?comp=block";

            string sig = container.ServiceClient.Credentials.ComputeHmac(canonicalizedString);

            nv = new user.NamedValue();
            nv.Name = "Authorization";

            nv.Value = "SharedKey " + container.ServiceClient.Credentials.AccountName + ":" + sig;

            result.Meta.Add(nv);

            result.Success = true;

            return result;
        }


        /// <summary>
        /// Multipart upload step. When an x-glad-uploadpara header is present, the request is for
        /// one block and UploadFilePart handles it with the raw path. Otherwise, once credentials
        /// check out, the reply tells the client to begin the multipart sequence with POST.
        /// </summary>
        public user.UploadResult MultiPartUploadFile(string path)
        {
            user.UploadResult result = new user.UploadResult();

            string up = HttpContext.Current.Request.Headers["x-glad-uploadpara"];

            if (string.IsNullOrEmpty(up) == false)
            {
                return UploadFilePart(up, path);
            }


            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Status = System.Net.HttpStatusCode.Forbidden.ToString();
                return result;
            }

            result.NextStep = "azuremultipart";
            result.Method = "POST";
            result.Success = true;
            return result;
        }


        /// <summary>
        /// Entry point for every upload. The x-glad-uploadcap header picks the step.
        /// "azure-partcomplete" does not contain "azurepart" because of its hyphen, so the two
        /// tests cannot catch the same value. Without either capability, the client is sent to a
        /// proxy node to upload the whole file.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}",
           BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public user.UploadResult UploadFile(string path, string useragent)
        {
            user.UploadResult result = new user.UploadResult();
            string capstr = HttpContext.Current.Request.Headers["x-glad-uploadcap"];
            result.IsHomeDirectory = true;

            if ((string.IsNullOrEmpty(capstr) == false) && (capstr.IndexOf("azurepart") != -1))
            {
                return MultiPartUploadFile(path);
            }

            if ((string.IsNullOrEmpty(capstr) == false) && (capstr.IndexOf("azure-partcomplete") != -1))
            {
                return CompletePartUploadFile(path);
            }





            // Clients that report "html4browser" are refused with REQUEST_STEP_NOT_SUPPORTED,
            // since this step relies on the client sending custom headers.
            if ((useragent != null) && (useragent == "html4browser"))
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.REQUEST_STEP_NOT_SUPPORTED.ToString("f");
                return result;
            }

            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Status = System.Net.HttpStatusCode.Forbidden.ToString();
                return result;
            }

            try
            {
                CloudBlobContainer container = GetAzureContainer(StorageInfo);

                CloudBlob blob = container.GetBlobReference(path);

                string httpPath = blob.Uri.AbsolutePath;

                // Rewrites the node's local-storage proxy URL to this service's upload handler.
                // For example, ".../localstor/" becomes ".../gladazure/upload.up". A URL not
                // ending in "/localstor/" only gets "upload.up" appended.
                string reqUrl = user.LoadBalancer.GetCurrentNode().m_LocalStorFileProxy;

                if (reqUrl.EndsWith("/localstor/") == true)
                {
                    reqUrl = reqUrl.Replace("/localstor/", "/gladazure/");
                }

                reqUrl = reqUrl + "upload.up";
                
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;

                result.IsHomeDirectory = true;
                result.Status = "continue";
                result.Success = true;

                result.Url = reqUrl;


                result.Meta = new List<user.NamedValue>();

                user.NamedValue nv = new user.NamedValue();

                // The path is sent as x-glad-altpath, the header GetRequestObjectPath reads. It
                // has not gone through GetRealPath, so it is still relative to the storage folder.
                nv.Name = "x-glad-altpath";
                nv.Value = HttpUtility.UrlEncode(path);


                user.NamedValue nv2 = new user.NamedValue();

                nv2.Name = "x-glad-storeconfig";
                // The client's storage descriptor is forwarded encrypted with AccessTicket.Encrypt
                // for the proxy node, so the client carries it without seeing it in plain text.
                nv2.Value = user.AccessTicket.Encrypt(WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"], 1);

                result.Method = "PUT";
                result.Meta.Add(nv);
                result.Meta.Add(nv2);

                result.NextStep = user.NEXT_STEP.HTTP_UPLOAD_FILE.ToString("f");
                
            }
            catch (Exception e)
            {
                // A failure sets HTTP 400 on the response, and the exception message is returned
                // in NextStep.
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;

                result.Status = "fail";
                result.NextStep = e.Message;
            }

            return result;
        }

        /// <summary>
        /// Reports a blob's size, ETag and UTC modification time. Any exception from
        /// FetchAttributes is reported as Success with FileExist false, so storage errors also read
        /// as an absent file.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public user.BasicFileInfo GetBasicFileInfo(string path)
        {
            user.BasicFileInfo result = new user.BasicFileInfo();
            path = GetRequestObjectPath(path);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result;
            }

            try
            {
                CloudBlobContainer container = GetAzureContainer(StorageInfo);

                path = GetRealPath(path, StorageInfo);
                CloudBlob blob = container.GetBlobReference(path);
                blob.FetchAttributes();

                result.Success = true;
                result.FileExist = true;

                result.Size = blob.Properties.Length;
                result.ETag = blob.Properties.ETag;
                result.LastModified = blob.Properties.LastModifiedUtc.ToString();

                return result;

            }
            catch (Exception)
            {
                result.Success = true;
                result.FileExist = false;
                return result;
            }
        }



        private static long HeadFileSize(string path, user.StorageInfo StorageInfo)
        {
            long InfoFileLength = 0;

            return InfoFileLength;
        }


        /// <summary>
        /// Copies or moves one blob to the name in the x-glad-newname header, which is URL-decoded
        /// and placed inside the storage folder like the source. A missing name fails before
        /// credentials are checked. "true" in x-glad-copyonly, in any case, keeps the source.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefile/{*File}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MoveFile(string File)
        {
            user.Result result = new user.Result();

            string nameHeader = HttpContext.Current.Request.Headers["x-glad-newname"];
            string copyOnlyHeader = HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool CopyOnly = false;


            if ((string.IsNullOrEmpty(copyOnlyHeader) == false) && (string.Compare(copyOnlyHeader, "true", true) == 0))
            {
                CopyOnly = true;                
            }

            if (string.IsNullOrEmpty(nameHeader) == true)
            {
                result.Reason = "Parameter missing";
                return result;
            }

            File = GetRequestObjectPath(File);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result;
            }

            File = GetRealPath(File, StorageInfo);
            nameHeader = HttpUtility.UrlDecode(nameHeader);
            nameHeader = GetRealPath(nameHeader, StorageInfo);

            try
            {

                CloudBlobClient blobClient = GetAzureClient(StorageInfo);

                CloudBlobContainer container = blobClient.GetContainerReference(StorageInfo.bucket);


                //Copy
                CloudBlob blob = container.GetBlobReference(nameHeader);
                CloudBlob blobSrc = container.GetBlobReference(File);

                //Copy over
                blob.CopyFromBlob(blobSrc);
                // The source is deleted only after the copy and this attribute fetch succeed. An
                // exception jumps to the catch block and leaves the source intact.
                blob.FetchAttributes();

                //If not Copy - remove the source
                if (CopyOnly == false)
                    blobSrc.DeleteIfExists();

                result.Success = true;

            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }




        /// <summary>
        /// Copies or moves the files directly inside a folder into the folder named by
        /// x-glad-newname. Subfolders are skipped, so nothing deeper moves. The zero-length $$$.$$$
        /// marker is not copied, so the source folder still exists after a move.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefolderfiles/{*Folder}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public user.Result MoveFolderFiles(string Folder)
        {
            user.Result result = new user.Result();

            string nameHeader = HttpContext.Current.Request.Headers["x-glad-newname"];
            string copyOnlyHeader = HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool CopyOnly = false;


            if ((string.IsNullOrEmpty(copyOnlyHeader) == false) && (string.Compare(copyOnlyHeader, "true", true) == 0))
            {
                CopyOnly = true;
            }

            if (string.IsNullOrEmpty(nameHeader) == true)
            {
                result.Reason = "Parameter missing";
                return result;
            }

            Folder = GetRequestObjectPath(Folder);

            user.StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = user.FAILED_REASON.CREDENTIALS_MISSING.ToString("f");
                return result;
            }

            Folder = GetRealPath(Folder, StorageInfo);
            nameHeader = HttpUtility.UrlDecode(nameHeader);
            nameHeader = GetRealPath(nameHeader, StorageInfo);

            CloudBlobClient blobClient = GetAzureClient(StorageInfo);

            CloudBlobContainer container = blobClient.GetContainerReference(StorageInfo.bucket);

            try
            {

                int percentRemove = 0;

                string absPathToPositionCompare = "";

                string Folder2 = Folder;

                if (Folder.EndsWith("/") == false)
                {
                    Folder2 += "/";
                }

                CloudBlobDirectory dir = container.GetDirectoryReference(Folder2);

                // absPathToPositionCompare is set here but not compared in the loop below.
                // Subdirectories are skipped by type alone.
                absPathToPositionCompare = dir.Uri.AbsolutePath;

                IEnumerable<IListBlobItem> enu = dir.ListBlobs();

                foreach (IListBlobItem item in enu)
                {
                    CloudBlobDirectory subdir = item as CloudBlobDirectory;

                    if (subdir != null)
                    {
                        continue;
                    }

                    CloudBlob file = item as CloudBlob;

                    string decPath = file.Name;
                    int pos = decPath.LastIndexOf("/");
                    if (pos >= 0)
                    {
                        decPath = decPath.Substring(pos + 1);
                    }

                    if ((decPath.Length == 0) && (file.Properties.Length == 0))
                        continue;

                    // The marker is matched case-insensitively here, unlike Dir, which compares
                    // its name exactly.
                    if ((file.Properties.Length == 0) && (string.Compare(decPath, "$$$.$$$", true) == 0))
                        continue;


                    //Copy

                    string srcPath = Folder + "/" + decPath;

                    string nameHead = nameHeader + "/" + decPath;

                    CloudBlob newBlob = container.GetBlobReference(nameHead);
                    CloudBlob src = container.GetBlobReference(srcPath);


                    //Copy over
                    newBlob.CopyFromBlob(src);
                    newBlob.FetchAttributes();


                    //If not Copy - remove the source
                    if (CopyOnly == false)
                        src.DeleteIfExists();

                    // The count grows after each file is copied. The 51st file makes it exceed 50,
                    // so the call stops with TOO_MANY_FILES after 51 files have already been
                    // handled, and Success stays unset.
                    percentRemove++;

                    if (percentRemove > 50)
                    {
                        result.Reason = user.FAILED_REASON.TOO_MANY_FILES.ToString();
                        return result;
                    }
                }

                result.Success = true;

            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }


        /// <summary>
        /// Tells callers which optional operations this plugin supports. Only FileMove is set,
        /// which advertises MoveFile and MoveFolderFiles.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "storageplugininfo", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public user.StoragePluginInfo GetStoragePluginInfo()
        {
            user.StoragePluginInfo result = new user.StoragePluginInfo();

            result.FileMove = true;
            result.Success = true;

            return result;

        
        }
    }
}
