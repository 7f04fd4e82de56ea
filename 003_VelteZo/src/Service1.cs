/*
 * A per-call WCF REST service that fronts a remote file store reached through GartaZo sessions. It
 * offers folder listing, folder creation and deletion, file deletion, rename, move or copy,
 * download links, upload targets and account signup, mostly in XML and JSON variants. Each storage
 * operation takes the same path: GetRequestObjectPath picks the object path, GetInfoFromHeader
 * builds a StorageInfo from the x-glad-storeconfig header, GetRealPath adds the configured folder
 * prefix, and GetBrasavexSession opens a session for the store call. Failures are mostly returned
 * as result objects carrying Success false and a Reason, not as thrown exceptions. Signup returns
 * an XML descriptor that clients send back in the store-config header on later calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;

using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using GartaZo;
using user;

namespace VelteZo
{
    /// <summary>
    /// PerCall gives every request a fresh instance, and the class has no fields, so nothing is
    /// shared between concurrent calls. All per-request input comes from headers and URI
    /// parameters. Several methods read HttpContext.Current, which is only set when the host turns
    /// on ASP.NET compatibility.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    [AspNetCompatibilityRequirementsAttribute(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service1 : IVelteZo, IStorageService2, IStorageService
    {
        /// <summary>
        /// The x-glad-altpath header, URL-decoded, overrides the path taken from the URI template,
        /// which lets a client send names the template cannot carry. Only one leading slash is
        /// removed. For example, a header of "%2Fdocs%2Fa.txt" decodes to "/docs/a.txt" and returns
        /// "docs/a.txt". A missing or empty header falls back to DefaultPath, which is returned as
        /// null when it is null.
        /// </summary>
        private String GetRequestObjectPath(String DefaultPath)
        {
            String value = System.Web.HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.Headers["x-glad-altpath"]);

            if (!String.IsNullOrEmpty(value))
            {
                if (value.StartsWith("/"))
                    value = value.Substring(1);

                return value;
            }
            else
            {
                if (DefaultPath != null && DefaultPath.StartsWith("/"))
                    DefaultPath = DefaultPath.Substring(1);

                return DefaultPath;
            }
        }

        /// <summary>
        /// Diagnostic endpoint that echoes the wildcard path and the folder query flag, which WCF
        /// parses as a bool.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return String.Format("You entered: {0}, {1}", value, folder);
        }

        /// <summary>
        /// Diagnostic endpoint that replies with the request URL and the caller's remote address as
        /// plain text.
        /// </summary>
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            String ip = GetIPAddressString();
            String absoluteURI = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World @" + System.Web.HttpContext.Current.Request.Url + " @  IVelteZo(brasavex stor) @ " + ip;
        }

        /// <summary>
        /// Reads the caller address from the RemoteEndpointMessageProperty of the current WCF
        /// message. It only works inside a WCF operation, because OperationContext.Current is set
        /// only there.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext context = OperationContext.Current;
            MessageProperties properties = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            string ipAddress = endpoint.Address;
            return ipAddress;
        }

        /// <summary>
        /// Same listing as Dir, but the reply is serialized as JSON instead of XML.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(String path, bool folderonly)
        {
            return Dir(path, folderonly);
        }

        /// <summary>
        /// Prefixes the descriptor folder to the path, then collapses doubled slashes in a single
        /// left-to-right pass. For example, folder "u1/" and path "docs" give "u1//docs", which
        /// becomes "u1/docs". With no info or an empty folder, the path comes back unchanged.
        /// </summary>
        static string GetRealPath(String path, StorageInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.folder))
                return path;

            path = info.folder + "/" + path;
            path = path.Replace("//", "/");
            return path;
        }

        /// <summary>
        /// Returns null in two cases: when the x-glad-storeconfig header is absent, or when the
        /// descriptor names the server's own account without a valid system token. Every caller
        /// turns null into an AccessKeyInvalid or Forbidden reply before touching the store.
        /// </summary>
        StorageInfo GetInfoFromHeader()
        {
            StorageInfo Info = new StorageInfo();
            // The header value is the XML form of a VelteZoDescriptor, parsed by fromXml below.
            var descriptor = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];

            if (descriptor == null)
                return null;

            VelteZoDescriptor GSD = new VelteZoDescriptor();
            GSD.fromXml(descriptor);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if ((GSD.AccessKeyId == "*brasavex" || GSD.StorageRegion == "*brasavex") && !AccessTicket.CheckSystemToken(GetSysTokenFromHeader()))
                return null;

            // The system token has already been accepted by this point. The server-account
            // credentials are filled in from server settings, so the secret never has to travel in
            // the header.
            if(GSD.AccessKeyId == "*brasavex" || GSD.StorageRegion == "*brasavex")
            {
                String UserName = Utils.GetTallanorSetting("BrasavexUserName");
                String Secret = Utils.GetTallanorSetting("BrasavexSecret");
                String AppKey = Utils.GetTallanorSetting("BrasavexAppKey");
                String AppName = Utils.GetTallanorSetting("BrasavexAppName");

                GSD.UserName = UserName ;
                GSD.AccessPoint = Utils.GetTallanorSetting("BrasavexAccessPoint");

                // The app key goes into StorageRegion because GetBrasavexSession reads the session
                // AppKey from that field first.
                GSD.StorageRegion = AppKey;
                GSD.SecretKey = Secret;
                GSD.Bucket = AppName;


            }

            // Only GSD is filled in on the returned StorageInfo.
            Info.GSD = GSD;

           
            return Info;
        }

        /// <summary>
        /// Lists one level of a folder: subfolders first, then files. With folderonly set, it
        /// returns straight after the subfolders. The result never reports truncation and always
        /// has a null Marker.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(String path, bool folderonly)
        {
            path = GetRequestObjectPath(path);
            // GetRequestObjectPath already removed one leading slash, and this removes a second
            // one. For example, a header of "//a" becomes "/a" and then "a".
            if (path != null && path.StartsWith("/"))
                path = path.Substring(1);

            DirResult result = new DirResult();


            // Null means the store-config header is missing or the server account was requested
            // without a system token.
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }


            String marker = WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            String s_max_key = WebOperationContext.Current.IncomingRequest.Headers["max-keys"];
            int maxkey = 0;
            int.TryParse(s_max_key, out maxkey);

            // The session is built from the header descriptor before any path work, and the same
            // session serves the single folder fetch below.
            Session session = GetBrasavexSession(StorageInfo);

            //append folder for everything

            String realPath = GetRealPath(path, StorageInfo);
            
            //root will fail if path ends with /
            if (realPath.EndsWith("/"))
                realPath = realPath.Substring(0, realPath.Length - 1);

            GartaZo.Folder folder = null;

            // An empty real path means the account root, which has its own call. Otherwise the
            // folder is fetched by its prefixed path with the trailing slash already removed, for
            // example "u1/docs/" becomes "u1/docs".
            if(String.IsNullOrEmpty(realPath))
                folder = session.GetRootFolder(1, 500 , FolderSortCode.Name, false);
            else
                folder = session.GetFolder(realPath, 1, 500 , FolderSortCode.Name, false);

            result.IsTruncated = false;
            result.Marker = null;
            // Path echoes the client-side path without the folder prefix, so the prefix added by
            // GetRealPath is not exposed.
            result.Path = path;
            result.Contents = new List<FileNode>();
            // A subfolder is added only when the node built from its name has a non-empty Key.
            foreach (var subFolder in folder.Folders)
            {
                FileNode node = new FileNode(subFolder.Name);
                node.IsFolder = true;
                if(!String.IsNullOrEmpty(node.Key))
                    result.Contents.Add(node);
            }

            if (folderonly)
            {
                result.Success = true;
                return result;
            }

            // Each file key is cut down to its last path segment, so "u1/docs/a.txt" becomes
            // "a.txt". A zero-byte entry whose name ends in "/" leaves an empty key and is skipped
            // as a folder placeholder.
            foreach (var file in folder.Files)
            {
                FileNode node = new FileNode();

                String key = file.Name;
                int index = key.LastIndexOf("/");
                if (index >= 0)
                    key = key.Substring(index + 1);

                if (key.Length == 0 && file.SizeBytes == 0)
                    continue;
                
                // The ETag prefers the MD5, then the metaData string. If both are empty, a new
                // GUID is used so the ETag is never empty, though that value changes on every
                // listing.
                if (!String.IsNullOrEmpty(file.MD5))
                    node.ETag = file.MD5;
                else
                    node.ETag = file.metaData;

                if(String.IsNullOrEmpty(file.MD5))
                   if(String.IsNullOrEmpty(node.ETag))
                       node.ETag = System.Guid.NewGuid().ToString();


                node.Key = key;    

                

                // The store's LastModified string is used when present. Otherwise CreatedDate is
                // converted to UTC and formatted with "u", which gives "yyyy-MM-dd HH:mm:ssZ".
                if (!String.IsNullOrEmpty(file.LastModified))
                    node.LastModified = file.LastModified;
                else
                    node.LastModified = file.CreatedDate.ToUniversalTime().ToString("u");
                //all times are UTC standard time.

                node.Size = file.SizeBytes;
                node.IsFolder = false;

                //quick fix , do not expose tallanor's temp folder
                if(node.Size == 0 && node.Key.EndsWith("_$folder$"))
                   continue;

                
                result.Contents.Add(node);
                
            }

            // Success is set only after both loops finish. An exception from the folder fetch or
            // the loops is not caught here.
            result.Success = true;

            return result;
        }

        /// <summary>
        /// The session AppKey comes from GSD.StorageRegion when that is set, otherwise from
        /// StorageInfo.appkey. The user name, secret, app name and access point come from
        /// StorageInfo's own fields. StorageInfo must be non-null, because the fallback reads
        /// appkey from it directly.
        /// </summary>
        static GartaZo.Session GetBrasavexSession(StorageInfo StorageInfo)
        {
            String AppKey = null;
            if (StorageInfo != null && StorageInfo.GSD != null)
                AppKey = StorageInfo.GSD.StorageRegion;
            if(String.IsNullOrEmpty(AppKey))
                AppKey = StorageInfo.appkey;
            GartaZo.Session session = new Session(AppKey, StorageInfo.storageusername, StorageInfo.secretkey, StorageInfo.appname, StorageInfo.accesspoint);
            return session;
        }

        /// <summary>
        /// Checks the store-config header, then hands the path to MkdirInternal, which catches
        /// store errors itself.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MkDir(String path)
        {
            path = GetRequestObjectPath(path);
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                Result FailedResult = new Result();
                FailedResult.Success = false;
                FailedResult.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return FailedResult;
            }
            
            return MkdirInternal(path, StorageInfo);
        }

        /// <summary>
        /// Static, so SignupService can create folders from a StorageInfo it builds itself, without
        /// any request header. An empty path succeeds without creating anything. On an exception
        /// Success stays unset and Reason carries the message.
        /// </summary>
        public static Result MkdirInternal(String path, StorageInfo StorageInfo)
        {
            Result result = new Result();
            try
            {
                if (String.IsNullOrEmpty(path))
                {
                    result.Success = true;
                    return result;
                }

                path = GetRealPath(path, StorageInfo);

                String pathToCreate = path;
                String parentFolder = "";
                // The trailing slash is dropped before splitting off the parent. For example,
                // "u1/docs/new/" gives pathToCreate "u1/docs/new" and parentFolder "u1/docs".
                if (pathToCreate.EndsWith("/"))
                    pathToCreate = pathToCreate.Substring(0, pathToCreate.Length - 1);

                int index = pathToCreate.LastIndexOf("/");
                // Index -1 (as in "new") or index 0 (as in "/new") leaves parentFolder empty, so
                // the folder is created from the root.
                if (index > 0)
                    parentFolder = pathToCreate.Substring(0, index);


                Session session = GetBrasavexSession(StorageInfo);

                GartaZo.Folder folder = null;
                if (String.IsNullOrEmpty(parentFolder))
                    folder = session.GetRootFolder(1, 1, FolderSortCode.Name, false);
                else
                    folder = session.GetFolder(parentFolder, 1, 1, FolderSortCode.Name, false);

                // CreateFolders receives the full path, not just the last segment, on the folder
                // object fetched for the parent.
                folder.CreateFolders(new String[] { pathToCreate });

                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }



            return result;
        }

        /// <summary>
        /// JSON variant with a bare body, which goes through MkDir and so uses the same header
        /// checks.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(String path)
        {
            return MkDir(path);
        }

        /// <summary>
        /// Deletes a folder after resolving it through the store, so a path that does not exist
        /// fails with the store's message as Reason.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result RmDir(String path)
        {
            path = GetRequestObjectPath(path);

            Result result = new Result();
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }

            // An empty path is refused before the folder prefix is added, so a request with no
            // path never reaches deletion of the root or of the configured folder.
            if (String.IsNullOrEmpty(path))
            {
                //Can add 403 Forbidden
                result.Success = false;
                result.Reason = FAILED_REASON.DirPathNotExist.ToString("f");
                return result;
            }

            path = GetRealPath(path, StorageInfo);

            try
            {
                Session session = GetBrasavexSession(StorageInfo);
              
                GartaZo.Folder folder = session.GetFolder(path, 1, 1, FolderSortCode.Name, false);
                // Deletion uses the Path reported by the fetched folder, not the string the client
                // sent.
                session.DeleteFolders(new String[] { folder.Path });
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRmDir(String path)
        {
            return RmDir(path);
        }

        /// <summary>
        /// Deletes one file by its prefixed path. There is no empty-path check, and any store error
        /// becomes the Reason with Success left unset.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(String path)
        {
            Result result = new Result();
            path = GetRequestObjectPath(path);
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }

            try
            {

                Session session = GetBrasavexSession(StorageInfo);

                path = GetRealPath(path, StorageInfo);

                session.DeleteFiles(new String[] { path });
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }

        /// <summary>
        /// JSON variant of DeleteFile with a bare body.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonDeleteFile(String path)
        {
            return DeleteFile(path);
        }

        //http://en.wikipedia.org/wiki/WebDAV
        //WebMessageBodyStyle.Bare is important
        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRename(String path, String name)
        {
            return Rename(path, name);
        }



        /// <summary>
        /// Renames a file or folder in place. The new name comes from the query, or from the
        /// x-glad-newname header, URL-decoded, which takes precedence. The object stays in its
        /// current parent folder, and name is used as a bare name.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(String path, String name)
        {
            Result result = new Result();

            String alternatename = System.Web.HttpContext.Current.Request.Headers["x-glad-newname"];
            if (!string.IsNullOrEmpty(alternatename))
                name = System.Web.HttpUtility.UrlDecode(alternatename);

            path = GetRequestObjectPath(path);

            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }

            path = GetRealPath(path, StorageInfo);

            String sessionPath = path + "/";

            try
            {
                int index = path.LastIndexOf('/');
                String destinationFolderPath = name;
                if (index > 0)
                {
                    destinationFolderPath = path.Substring(0, index + 1) + name;
                    sessionPath = path.Substring(index + 1) + "/";
                }



                Session session = GetBrasavexSession(StorageInfo);


                // Folder or file is decided by probing: if GetFolder succeeds, the path is a
                // folder.
                bool treatAsFolder = false;
                GartaZo.Folder testForFolder = null;
                try
                {
                    testForFolder = session.GetFolder(path, 1, 1, FolderSortCode.Name, false);
                    treatAsFolder = true;
                }
                catch (Exception exp)            
                {
                    // An exception whose message mentions both "invalid" and "path" (in any case)
                    // is read as "not a folder", and the path is treated as a file. Any other
                    // message aborts the call with that message. A null message aborts with
                    // Invalid.
                    if (exp.Message != null)
                    {
                        String ToLowerStr = exp.Message.ToLower();
                        if (ToLowerStr.Contains ("invalid") && ToLowerStr.Contains("path"))
                        {
                            treatAsFolder = false;
                        }
                        else
                        {
                            result.Success = false;
                            result.Reason = exp.Message;
                            return result;
                        }
                    
                    
                    }
                    else
                    {
                         result.Success = false;
                         result.Reason = FAILED_REASON.Invalid.ToString("f");
                         return result;
                    }
                }

                if (treatAsFolder)
                {
                    testForFolder.Rename(name);
                }
                else
                {
                    // Files are renamed through the raw RENAME_FILE command. That command takes
                    // the absolute path from MakeAbsolutePath plus the new file name only.
                    APIParam[] apiParams = new APIParam[2];
                    apiParams[0] = new APIParam("filePath", session.MakeAbsolutePath(path));
                    apiParams[1] = new APIParam("newFileName", name);      
                 

                   Transport.ExecuteCommand(APICommands.RENAME_FILE, apiParams, session.AccountLogin);
               }

                    // Success is reached only when neither the folder rename nor the file command
                    // threw. Otherwise the outer catch supplies Reason.
                    result.Success = true;
            
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }

            return result;
        }


        //this is for the client that can decode themselves.
        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult CreateDownloadSession(String path)
        {
            return CreateDownloadSessionCommon(path);
        }


        /// <summary>
        /// JSON variant of the download-link request.
        /// </summary>
        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public DownloadResult JsonCreateDownloadSession(String path)
        {
            return CreateDownloadSessionCommon(path);
        }

        /// <summary>
        /// Produces a time-limited download link instead of streaming the file. Clients marked
        /// "html4browser" in x-glad-useragent are refused up front.
        /// </summary>
        DownloadResult CreateDownloadSessionCommon(String path)
        {
            String useragent = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];
            String requeststring = System.Web.HttpContext.Current.Request.Headers["x-glad-requestip"];
            if (useragent != null && useragent == "html4browser")
            {


                DownloadResult failedResult = new DownloadResult();
                failedResult.Success = false;
                failedResult.Reason = FAILED_REASON.HTML4BrowserUnsupported.ToString("f");
                return failedResult ;
                
            }
            path = GetRequestObjectPath(path);
            if (path != null && path.StartsWith("/"))
                path = path.Substring(1);

            // A missing or rejected descriptor returns Forbidden in the result's StatusCode field
            // with no Reason text.
            StorageInfo StorageInfo = GetInfoFromHeader();
            if (StorageInfo == null)
            {
                DownloadResult ForbiddenResult = new DownloadResult();

                ForbiddenResult.Success = false;
                ForbiddenResult.StatusCode = System.Net.HttpStatusCode.Forbidden;
                return ForbiddenResult;
            }

            // x-glad-requestip is passed to the link request only when it contains no colon. A
            // value carrying a port, or any IPv6 form, is dropped to null.
            if (!string.IsNullOrEmpty(requeststring)) //has : then get rid of it
                if (-1 != requeststring.IndexOf (':'))
                    requeststring = null;

            try
            {
                Session session = GetBrasavexSession(StorageInfo);

              
                path = GetRealPath(path, StorageInfo);
                GartaZo.FileDownloader nowDownloader = session.GetFileDownloader();


                String downloadLink = nowDownloader.GetDownloadLink4SeveralHrsLBA(path, requeststring);
                // A null link is reported as AccessKeyInvalid instead of throwing.
                if(downloadLink == null)
                {

                    DownloadResult failedResult = new DownloadResult();
                    failedResult.Success = false;
                    failedResult.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                    return failedResult ;
                }	

                DownloadResult result = new DownloadResult();

                result.Success = true;
                result.StatusCode = System.Net.HttpStatusCode.OK;

                // Plain-http links whose text contains "archive.example" are rewritten to https by
                // swapping the scheme prefix only.
                if (downloadLink.Contains("archive.example") && downloadLink.StartsWith("http://"))
                    downloadLink = "https://" + downloadLink.Substring("http://".Length);

                result.Url = downloadLink;
                return result;
            }
            catch (Exception exp)
            {
                // Store exceptions become a BadRequest status and the message in both
                // StatusDescription and Reason. These are fields of the result object, and the
                // HTTP response status is not changed here.
                DownloadResult problem = new DownloadResult();

                problem.StatusCode = System.Net.HttpStatusCode.BadRequest;
                problem.StatusDescription = exp.Message;

                problem.Success = false;
                problem.Reason = exp.Message;

                return problem;
            }
        }

        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(String path)
        {
            Result result = new Result();
            return null;
        }

        /// <summary>
        /// JSON variant of the upload handshake, with the same behaviour as UploadFile.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(String path, String useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// XML variant of the upload handshake, with the same behaviour as UploadFile.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(String path, String useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// Does not receive file bytes. It asks the store for an upload node and returns the URL,
        /// token and form fields the client uses to POST the file there directly. A missing or
        /// rejected descriptor yields Status "Forbidden" and returns at once.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult UploadFile(String path, String useragent)
        {
            UploadResult result = new UploadResult();
            result.IsHomeDirectory = true;

            String requeststring = System.Web.HttpContext.Current.Request.Headers["x-glad-requestip"];
            // As in the download path, a request IP containing a colon is dropped to null before
            // it goes to the store.
            if (!string.IsNullOrEmpty(requeststring)) //has : then get rid of it
                if (-1 != requeststring.IndexOf(':'))
                    requeststring = null;

            path = GetRequestObjectPath(path);
            StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Status = System.Net.HttpStatusCode.Forbidden.ToString();
                return result;
            }

            try
            {

                bool httpsDownloadURL = false;
                if (StorageInfo.accesspoint != null && StorageInfo.accesspoint.StartsWith ("https://"))
                {
                    httpsDownloadURL = true;
                }

                Session session = GetBrasavexSession(StorageInfo);

                path = GetRealPath(path, StorageInfo);

                //this is to ensure metadata creation
                try
                {
                    // A failure here is swallowed, so the upload handshake goes on even if this
                    // metadata call fails.
                    session.SetLastModified(path);
                }
                catch (Exception) {  }

                String destPath = path;
                String fileName = path;

                // Splits the prefixed path into folder and file name. "u1/docs/a.txt" gives
                // destPath "u1/docs" and fileName "a.txt". Both "/a.txt" and "a.txt" give destPath
                // "/" and fileName "a.txt".
                int index = path.LastIndexOf("/");
                if (index > 0)
                {
                    fileName = path.Substring(index + 1);
                    destPath = path.Substring(0, index);
                }
                else if (index == 0)
                {
                    fileName = path.Substring(index + 1);
                    destPath = "/";
                }
                else
                {
                    destPath = "/";
                }

                // The HTTP status is set to OK before the store is asked for a node. The catch
                // below overwrites it with BadRequest if that step fails.
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                result.Status = "continue";
                result.Success = true;
            
           


               GartaZo.Uploader nowUploader = session.GetFileUploader(path);



               //GartaZo does not work with unknown file size this is a work around
               String sizestring = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-size"];
               // x-glad-size gives the expected upload size. When it is missing or unparsable, 1
               // MiB (1048576 bytes) is used. The reassignment matters because a failed TryParse
               // sets the value to 0.
               long filesizeOfUploadPrediction = 1024 * 1024;
               if (!long.TryParse(sizestring, out filesizeOfUploadPrediction))
                   filesizeOfUploadPrediction = 1024 * 1024;


               UploadStorageNode targetNode = nowUploader.GetUploadStorageNodeLBA(filesizeOfUploadPrediction, destPath, requeststring);

                // Form-upload clients get the field values to post: a form action on the node host
                // over plain http, the destination folder, the upload token, a forwarding page and
                // the file field name "uploadFile1". They return before the URL branch.
                if (useragent == "html4browser")
                {
                    result.NextStep = "formupload";
                    NamedValue namedValue = new NamedValue();
                    namedValue.Name = "action";
                    namedValue.Value = "http://" + targetNode.Host + "//Upload.ashx";
                    result.Para.Add(namedValue);

                    NamedValue namedValue2 = new NamedValue();
                    namedValue2.Name = "destFolderPath";
                    namedValue2.Value = destPath;
                    result.Para.Add(namedValue2);

                    NamedValue namedValue3 = new NamedValue();
                    namedValue3.Name = "uploadToken";
                    namedValue3.Value = targetNode.AccessToken;
                    result.Para.Add(namedValue3);


                    NamedValue namedValue4 = new NamedValue();
                    namedValue4.Name = "forwardingUrl";
                    namedValue4.Value = "http://www.tallanor.com/succeed.html";
                    result.Para.Add(namedValue4);

                    NamedValue namedValue5 = new NamedValue();
                    namedValue5.Name = "filefield";
                    namedValue5.Value = "uploadFile1";
                    result.Para.Add(namedValue5);


                    return result;

                }

                String uploadurl = "http://";
                if(httpsDownloadURL)
                   uploadurl = "https://";
                if(targetNode.Host.Contains("://"))
                    uploadurl = "";

                String fullurl = uploadurl + targetNode.Host + "/upload.ashx?uploadToken=" + System.Web.HttpUtility.UrlEncode(targetNode.AccessToken) + "&destFolderPath=" + System.Web.HttpUtility.UrlEncode(destPath);

                result.Success = true;
                result.Url = fullurl;
                result.Status = "continue";
                result.Method = "POST";
                result.FormPostFileName = fileName;
                result.FormPostFileField = "uploadFile1";

                // Meta and Para are replaced with empty lists, and the client is told to POST the
                // file under FormPostFileName in field "uploadFile1".
                result.Meta = new List<NamedValue>();
                result.Para = new List<NamedValue>();
                result.NextStep = NEXT_STEP.UploadNextStep.ToString("f");

            }
            catch (Exception exp)
            {
                // Store errors set the HTTP response itself to BadRequest with the message as
                // status text. The result gets Status "fail" and the message in NextStep.
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = exp.Message;
                result.Status = "fail";
                result.NextStep = exp.Message;

            }

            return result;
        }

        /// <summary>
        /// Looks up one file's size, ETag and modification time. Any exception, including a missing
        /// file, returns Success false with the message, and FileExist is left unset.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public BasicFileInfo GetBasicFileInfo(String path)
        {
            BasicFileInfo result = new BasicFileInfo();

            path = GetRequestObjectPath(path);
            StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }

            try
            {

                Session session = GetBrasavexSession(StorageInfo);


                path = GetRealPath(path, StorageInfo);


                GartaZo.BrasavexFileInfo fileinfo = session.GetFileInfo(path);//if it throws an exception it is considered file not exist
                
                result.Success = true;
                result.FileExist = true;
                result.Size = fileinfo.Size;
                result.ETag = fileinfo.Etag;
                result.LastModified = fileinfo.LastModify.ToString();

                return result;
            }
            catch (Exception exp)
            {
                result.Success = false;
                result.Reason = exp.Message;
                return result;
            }
            


        }

#region Brasavex API Bridge Info
        /// <summary>
        /// Moves, or copies when x-glad-copyonly equals "true" in any case, one file to the full
        /// destination path given in x-glad-newname. A missing header returns "Parameter missing"
        /// with Success unset.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefile/{*File}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MoveFile(String File)
        {
            Result result = new Result();

            String alternatename = System.Web.HttpContext.Current.Request.Headers["x-glad-newname"];
            String copyonlyStr = System.Web.HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool copyonly = false;
            if (!(string.IsNullOrEmpty(copyonlyStr)))
                if (string.Compare(copyonlyStr, "true", true) == 0)
                    copyonly = true;

            if (string.IsNullOrEmpty(alternatename))
            {
                result.Reason = "Parameter missing";
                return result;
            }

            File = GetRequestObjectPath(File);

            StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }

            File = GetRealPath(File, StorageInfo);

            alternatename = System.Web.HttpUtility.UrlDecode(alternatename);

            // The destination also gets the folder prefix, so source and destination are both
            // resolved inside the same configured folder.
            alternatename = GetRealPath(alternatename, StorageInfo);

            //first determine if it is really the same dir
            String destPath;
            String destName;

            int i = alternatename.LastIndexOf("/");
            // The destination must end in a file name. "u1/docs/b.txt" gives destPath "u1/docs"
            // and destName "b.txt". "/b.txt" gives an empty destPath. A trailing slash, or no
            // slash at all, is rejected as "not a file name".
            if (i >= 0 && i < alternatename.Length - 1)
            {
                if (i > 0)
                    destPath = alternatename.Substring(0, i);
                else
                    destPath = "";

                destName = alternatename.Substring(i + 1);
            }
            else
            {
                result.Success = false;
                result.Reason = "not a file name";
                return result;
            }


            //if the base name is the same , simply move
            String baseName = File;
            // baseName is the source's last segment, for example "a.txt" for "u1/a.txt". It is
            // compared with destName to decide whether a rename step is needed.
            i = File.LastIndexOf("/");
            if (i >= 0 && i < File.Length - 1)
            {
                baseName = File.Substring(i + 1);
            }

            try
            {
                Session session = GetBrasavexSession(StorageInfo);

                List<APIParam> paramList = new List<APIParam>();
                // The move and copy commands take only a destination folder, so the file keeps its
                // original name in this first step.
                paramList.Add(new APIParam("destFolderPath", destPath));
                paramList.Add(new APIParam("srcFilePath", File));

                if (copyonly)
                {
                    Transport.ExecuteCommand(APICommands.COPY_FILES, paramList.ToArray(), session.AccountLogin);

                }
                else
                {
                    Transport.ExecuteCommand(APICommands.MOVE_FILES, paramList.ToArray(), session.AccountLogin);

                }


                //do we need to call rename
                if (baseName != destName)
                {
                    String newPath = destPath + "/" + baseName;
                    APIParam[] apiParams = new APIParam[2];
                    apiParams[0] = new APIParam("filePath", session.MakeAbsolutePath(newPath));
                    apiParams[1] = new APIParam("newFileName", destName);

                    Transport.ExecuteCommand(APICommands.RENAME_FILE, apiParams, session.AccountLogin);
                }


                result.Success = true;
            }
            catch (Exception exp)
            {
                result.Reason = exp.Message;
            }
            return result;
        }

        /// <summary>
        /// Moves or copies every file directly inside the source folder into the destination folder
        /// in x-glad-newname, keeping each file's name. Subfolders are not moved.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "movefolderfiles/{*Folder}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MoveFolderFiles(String Folder)
        {
            Result result = new Result();

            String alternatename = System.Web.HttpContext.Current.Request.Headers["x-glad-newname"];
            String copyonlyStr = System.Web.HttpContext.Current.Request.Headers["x-glad-copyonly"];

            bool copyonly = false;
            if (!(string.IsNullOrEmpty(copyonlyStr)))
                if (string.Compare(copyonlyStr, "true", true) == 0)
                    copyonly = true;

            if (string.IsNullOrEmpty(alternatename))
            {
                result.Reason = "Parameter missing";
                return result;
            }

            Folder = GetRequestObjectPath(Folder);

            StorageInfo StorageInfo = GetInfoFromHeader();

            if (StorageInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.AccessKeyInvalid.ToString("f");
                return result;
            }

            Folder = GetRealPath(Folder, StorageInfo);

            alternatename = System.Web.HttpUtility.UrlDecode(alternatename);

            alternatename = GetRealPath(alternatename, StorageInfo);


           
            try
            {
                //this is just a copy minus the folder
                Session session = GetBrasavexSession(StorageInfo);
                
                GartaZo.Folder folder = null;

                // A trailing slash is trimmed, and an empty result means the account root, as in
                // Dir.
                if(Folder.EndsWith ("/"))
                    Folder = Folder.Substring (0, Folder.Length -1);
           

                if(String.IsNullOrEmpty(Folder))
                    folder = session.GetRootFolder(1, 500 , FolderSortCode.Name, false);
                else
                    folder = session.GetFolder(Folder, 1, 500 , FolderSortCode.Name, false);


                // Files are sent one command at a time. The first exception stops the loop, and
                // files already handled stay moved or copied.
                foreach (var file in folder.Files)
                {
                    List<APIParam> paramList = new List<APIParam>();
                    paramList.Add(new APIParam("destFolderPath", alternatename));
                    paramList.Add(new APIParam("srcFilePath", file.Path));

                    if (copyonly)
                        Transport.ExecuteCommand(APICommands.COPY_FILES, paramList.ToArray(), session.AccountLogin);
                    else
                        Transport.ExecuteCommand(APICommands.MOVE_FILES, paramList.ToArray(), session.AccountLogin);
                }

                result.Success = true;
            }
            catch (Exception exp)
            {
                result.Reason = exp.Message;
            }
            return result;
        }

#endregion

        /// <summary>
        /// Tells clients that this storage plugin supports file move.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "storageplugininfo", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public StoragePluginInfo GetStoragePluginInfo()
        {
            StoragePluginInfo result = new StoragePluginInfo();

            result.Success = true;
            result.FileMove = true;

            return result;
        }

#region SignupAPI
        /// <summary>
        /// Second diagnostic endpoint that replies with the request URL and the caller address.
        /// </summary>
        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            String ip = GetIPAddressString();
            String absoluteURI = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World2 @ GHelper " + System.Web.HttpContext.Current.Request.Url + " @  IMelbevexStorage brasavex @ " + ip;
        }

        /// <summary>
        /// Returns the raw x-glad-token header, or null when it is absent. SignupService forwards
        /// it to the user-management call.
        /// </summary>
        static String GetTokenFromHeader()
        {
            var getstrig = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
            return getstrig;
        }

        /// <summary>
        /// Returns the raw x-glad-systok header, which is checked by AccessTicket.CheckSystemToken.
        /// </summary>
        static String GetSysTokenFromHeader()
        {
            var getstrig = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
            return getstrig;
        }

        /// <summary>
        /// Creates storage for a new user and returns, in Context, the descriptor XML that later
        /// requests send as x-glad-storeconfig. It only runs for callers with a valid system token.
        /// A bad token is reported with the DirPathNotExist reason.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SignupService(String DomainUser, String Descriptor, String WcfEndPoint)
        {
            Result result = new Result();

            String tok = GetSysTokenFromHeader();
            if (!AccessTicket.CheckSystemToken(tok))
            {
                result.Success = false;
                result.Reason = FAILED_REASON.DirPathNotExist.ToString();
                return result;
            }


            String token = GetTokenFromHeader();

            if (string.IsNullOrEmpty(DomainUser))
                DomainUser = ".";

            // The service endpoint is the request URL cut after its last slash. For example,
            // ".../svc/signupservice" becomes ".../svc/".
            String TheWebServiceEndpoint = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            int index = TheWebServiceEndpoint.LastIndexOf("/");
            if (index > 0)
                TheWebServiceEndpoint = TheWebServiceEndpoint.Substring(0, index + 1);

            UserMgmtLib userMgmtLib = new UserMgmtLib(WcfEndPoint);
            userMgmtLib.x_glad_token = token;

            // The user's storage metadata is fetched from the user-management service at
            // WcfEndPoint, using the caller's token. Any failure there stops signup with that
            // service's Reason.
            MetaResult getConfigResult = userMgmtLib.User_GetMeta(DomainUser, user.Common.HomeStorageServiceString, "service_storage");

            if (!getConfigResult.Success)
            {
                result.Reason = getConfigResult.Reason;
                return result;
            }

            String checkResult = getConfigResult.Reason;//OK , Wrong , Invalid
            //if Check Access Validated , then we need to arrange the user's field , and generate Web Service Config

            SignupInfo signupInfo = new SignupInfo();
            signupInfo.fromXml(Descriptor);

            VelteZoDescriptor GSD = null;

            // With the user's own account, the credentials come from the signup descriptor. A
            // Bucket of "cp:::app" is split into StorageRegion "cp" and Bucket "app". A bucket
            // that starts with ":::" is not split.
            if (signupInfo.BringOwnAccount)
            {
                GSD = new VelteZoDescriptor();
                GSD.UserName = signupInfo.AccessKeyId;
                GSD.SecretKey = signupInfo.SecretKey;
                GSD.Bucket = signupInfo.Bucket;

                int sindex = signupInfo.Bucket.IndexOf(":::");
                if (sindex > 0)
                {
                    String cpAppName = signupInfo.Bucket.Substring(0, sindex);
                    String appName = signupInfo.Bucket.Substring(sindex + 3);

                    GSD.StorageRegion = cpAppName;
                    GSD.Bucket = appName;
                }

                GSD.Folder = signupInfo.Folder;
                GSD.AccessPoint = signupInfo.AuthUrl;

                StorageInfo userInfo = new StorageInfo();
                userInfo.GSD = GSD;
                // The Documents and Pictures folders are created in the user's own account, and
                // their results are not checked.
                MkdirInternal("Documents", userInfo);
                MkdirInternal("Pictures", userInfo);
            }
            else
            {
                // Without an own account, a fresh GUID folder with Documents and Pictures is
                // created under the server's account. The returned descriptor carries only the
                // "*brasavex" marker and that folder, with no secret or bucket. Later calls using
                // it therefore need a system token, as GetInfoFromHeader enforces.
                GSD = new VelteZoDescriptor();
                String folder = Guid.NewGuid().ToString();

                String UserName = Utils.GetTallanorSetting("BrasavexUserName");
                String Secret = Utils.GetTallanorSetting("BrasavexSecret");
                String AppKey = Utils.GetTallanorSetting("BrasavexAppKey");
                String AppName = Utils.GetTallanorSetting("BrasavexAppName");

                VelteZoDescriptor ServerGSD = new VelteZoDescriptor();

                ServerGSD.UserName = UserName;
                ServerGSD.AccessPoint = Utils.GetTallanorSetting("BrasavexAccessPoint");

                ServerGSD.StorageRegion = AppKey;
                ServerGSD.SecretKey = Secret;
                ServerGSD.Bucket = AppName;

                StorageInfo userInfo = new StorageInfo();
                userInfo.GSD = ServerGSD;

                MkdirInternal(folder, userInfo);
                MkdirInternal(folder + "/Documents", userInfo);
                MkdirInternal(folder + "/Pictures", userInfo);

                GSD.StorageRegion = "*brasavex";
                GSD.SecretKey = null;
                GSD.Bucket = null;
                GSD.Folder = folder;
            }

            GSD.ServiceType = 9; //BRASAVEX

            GSD.Endpoint = TheWebServiceEndpoint;
            // An empty ServiceGuid falls back to Common.NivanixPlugin before it is written into
            // the descriptor.
            if (signupInfo.ServiceGuid == Guid.Empty)
                signupInfo.ServiceGuid = Common.NivanixPlugin;
            GSD.Guid = signupInfo.ServiceGuid.ToString();
            String WebServiceConfig = GSD.toXml();

            result.Context = WebServiceConfig;
            result.Success = true;

            return result;
        }

        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CancelService(String Token, String DomainUser, String License)
        {
            //this is called when CANCEL SERVICE is trigered
            Utils.log("Cancel Service Request");
            return new Result();
        }

#endregion

    }


}
