/*
 * Exposes storage operations over WCF web routes and maps each request onto a Windows file path.
 * The file operations first take a relative path from the URI or the x-glad-altpath header
 * (GetRequestObjectPath). They then build a StorageInfo from the x-glad-storeconfig header
 * (GetInfoFromHeader) and resolve a physical path through GetRealPath, which calls
 * CheckRelativePath. After that they call FileSys inside an Impersonation scope and fold
 * exceptions into Result.Reason. Download and upload sessions carry no file data; each returns a
 * URL holding an encrypted ticket. SignupService builds a storage descriptor for a user and reuses
 * MkdirInternal to create the starting folders, and the Json* routes forward to their XML
 * counterparts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Web;
using System.Web.Hosting;
using user;
using System.Net;
using System.Security.Principal;
using System.Security.AccessControl;
using System.IO;
using System.Xml;
using System.ServiceModel.Channels;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace VelteZo
{
    /// <summary>
    /// A new instance serves every call and the class has no instance fields. HttpContext.Current
    /// is read throughout, so hosting must turn ASP.NET compatibility on; this attribute only
    /// allows it.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode
                                        = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class VelteZoFileServer : IVelteZo
    {
        /// <summary>
        /// Host name put in front of the download and upload ticket URLs, taken from the node
        /// LoadBalancer reports as current.
        /// </summary>
        private static String GetExternalDNS()
        {
            return LoadBalancer.GetCurrentNode().m_ExtDNS;   
        }

        /// <summary>
        /// A URL-decoded x-glad-altpath header wins over the path bound from the URI. One leading
        /// slash is dropped from whichever is used, so "/a/b" gives "a/b" while "//a" gives "/a". A
        /// null default stays null.
        /// </summary>
        private String GetRequestObjectPath(String DefaultPath)
        {
            String objpath = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);
            if (!String.IsNullOrEmpty(objpath))
            {
                if (objpath.StartsWith("/"))
                    objpath = objpath.Substring(1);

                return objpath;
            }
            else
             {
                  if (DefaultPath != null && DefaultPath.StartsWith("/"))
                       DefaultPath = DefaultPath.Substring(1);

                  return DefaultPath;
             }
        }

        /// <summary>
        /// Diagnostic route that formats both bound values; folder is bound from the query string
        /// as a bool.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value, folder);
        }

        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            String clientip = GetIPAddressString();
            string text = HttpContext.Current.Request.Url.AbsoluteUri;
            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(File Server) @ " + clientip;
        }


        
        /// <summary>
        /// Reads the caller address from the RemoteEndpointMessageProperty in the incoming message
        /// properties. It works only inside an operation, where OperationContext.Current is set.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext context = OperationContext.Current;
            MessageProperties prop = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty RemoteEndpointMessageProperty = prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            string ip = RemoteEndpointMessageProperty.Address;
            return ip;
        }

        /// <summary>
        /// Throws UnauthorizedAccessException for any segment that is two or more dots once spaces
        /// are removed. Both '/' and '\' split segments, so "a/. ./b" and "a\...\b" throw. "./a"
        /// passes because "." is under two characters, and "a..b" passes because trimming dots
        /// leaves text. Null or empty input passes.
        /// </summary>
        private static void CheckRelativePath(String path)
        {
            if (String.IsNullOrEmpty(path))
                return;

            foreach (String segment in path.Split('/', '\\'))
            {
                String s = segment.Replace(" ", "");
                if (s.Length >= 2 && s.Trim('.').Length == 0)
                    throw new UnauthorizedAccessException("Invalid path: " + path);
            }
        }

        /// <summary>
        /// Joins accesspoint, optional folder and the relative path, then turns every '/' into '\'.
        /// Example with accesspoint "X", folder "f" and path "a/b": "f/a/b", then "X\f/a/b", then
        /// "X\f\a\b". An empty path yields the folder, or accesspoint alone when there is no
        /// folder.
        /// </summary>
        private static String GetRealPath(string path, StorageInfo info)
        {
            CheckRelativePath(path);

            // Without a folder the path hangs directly off accesspoint; with info null the
            // relative path comes back unchanged apart from separators.
            if (info == null || String.IsNullOrEmpty(info.folder))
            {
                if (String.IsNullOrEmpty(path))
                    path = info == null ? "" : info.accesspoint;
                else if (info != null)
                    path = info.accesspoint + "\\" + path;

                path = path.Replace('/', '\\');
                return path;
            }
            else //use info
            {
                if (String.IsNullOrEmpty(path))
                    path = info.folder;
                else
                    path = info.folder + "/" + path;

                // Collapses the doubled slash that appears when folder ends with '/' or the path
                // starts with one, e.g. "f/" and "a" give "f//a", then "f/a".
                path = path.Replace("//", "/");
                path = info.accesspoint + "\\" + path;
                path = path.Replace('/', '\\');
                return path;
            }
        }


        /// <summary>
        /// Parses the header's XML into a VelteZoDescriptor. A missing header returns null, which
        /// callers turn into a not-authorized or Forbidden reply.
        /// </summary>
        private StorageInfo GetInfoFromHeader()
        {
            StorageInfo ry = new StorageInfo();
            String gsdx = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];

            if (gsdx == null)
                return null;

            VelteZoDescriptor GSD = new VelteZoDescriptor();
            GSD.fromXml(gsdx);
            // The secret key arrives encrypted and is decrypted before the descriptor is attached,
            // so later readers of GSD see the plain key.
            if (!String.IsNullOrEmpty(GSD.SecretKey))
                GSD.SecretKey = AccessTicket.Decrypt(GSD.SecretKey, 1);
            ry.GSD = GSD;
            return ry;           
        }

        /// <summary>
        /// JSON form of Dir; the same logic runs and only the wire format differs.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(string path, bool folderonly)
        {
            return this.Dir(path, folderonly);
        }

        /// <summary>
        /// Path resolution, the header check and GetRealPath run before the try, so a path rejected
        /// by CheckRelativePath leaves the method as an exception rather than a Reason.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(string path, bool folderonly)
        {
            path = GetRequestObjectPath(path);
            DirResult res = new DirResult();
            StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                res.Success = false;
                res.Reason = FAILED_REASON.NOT_AUTHORIZED.ToString("f");
                return res;
            }

            path = GetRealPath(path, info);
            
            try
            {
                // The listing runs inside an Impersonation scope built from the storage user name,
                // secret key and target path. The using block disposes it on return or exception
                // alike.
                using (new Impersonation(info.storageusername, info.secretkey, path))
                {
                    Trace.WriteLine("[Impersonation]FileSvr Context:"+WindowsIdentity.GetCurrent().Name+","+path);
                    // On success the FileSys result replaces res wholesale. On failure res keeps
                    // its constructed values and only gains a Reason chosen by exception type.
                    res = FileSys.ListDir(path);
                    return res;
                }
            }
            catch (DirectoryNotFoundException)
            {
                res.Reason = FAILED_REASON.FILE_NOT_EXIST.ToString();
            }
            catch (PathTooLongException)
            {
                res.Reason = "Path too long";
            }
            catch (UnauthorizedAccessException)
            {
                res.Reason = FAILED_REASON.FILE_PERMISION_DENIED.ToString();
            }
            catch (Exception e)
            {
                res.Reason = e.Message;
            }
            return res;
        }

        /// <summary>
        /// The header check happens here; the directory work is shared with SignupService through
        /// MkdirInternal.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MkDir(string path)
        {
            path = GetRequestObjectPath(path);
            StorageInfo info = GetInfoFromHeader();
            if (info == null)
            {
                Result ret2 = new Result();
                ret2.Success = false;
                ret2.Reason = FAILED_REASON.NOT_AUTHORIZED.ToString("f");
                return ret2;
            }
            return MkdirInternal(path, info);
        }

        /// <summary>
        /// Static so SignupService can create folders from a StorageInfo it builds itself. Any
        /// exception, including a CheckRelativePath rejection inside GetRealPath, becomes Reason.
        /// </summary>
        public static Result MkdirInternal(string path, StorageInfo StorageInfo)
        {
            Result ret = new Result();
            try
            {
                // An empty path means the root itself and reports Success true without touching
                // the disk.
                if (String.IsNullOrEmpty(path))
                {
                    ret.Success = true;
                    return ret; //AccessPoint
                }
                path = GetRealPath(path, StorageInfo);
                using (new Impersonation(StorageInfo.storageusername, StorageInfo.secretkey, path))
                {
                    ret.Success = FileSys.CreateDirectory(path);
                }
            }
            catch (Exception err)
            {
                ret.Reason = err.Message;
            }
            return ret;
        }

        /// <summary>
        /// JSON form of MkDir.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(string path)
        {
            return this.MkDir(path);
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result RmDir(string path)
        {
            path = GetRequestObjectPath(path);
            Result displayer = new Result();
            StorageInfo info = GetInfoFromHeader();
            if (info == null)
            {
                displayer.Success = false;
                displayer.Reason = FAILED_REASON.NOT_AUTHORIZED.ToString("f");
                return displayer;
            }
            // Checked before GetRealPath, since an empty path would resolve to the folder or
            // accesspoint root.
            if (string.IsNullOrEmpty(path))
            {
                displayer.Success = false;
                displayer.Reason = FAILED_REASON.FILE_PERMISION_DENIED.ToString("f");
                 return displayer;
                //no do not delete the whole storage
            }
            path = GetRealPath(path, info);

            try
            {
                using (new Impersonation(info.storageusername, info.secretkey, path))
                {
                    displayer.Success = FileSys.RmDir(path);
                    if (!displayer.Success)
                    {
                        // Win32 codes 2 and 3 (file not found, path not found) give FILE_NOT_EXIST
                        // without an exception. Any other code is thrown as Win32Exception, so the
                        // catch below copies its system message into Reason. The last-error read
                        // sits directly after the failing call.
                        int errorcode = Marshal.GetLastWin32Error();
                        if (errorcode == 2 || errorcode == 3)
                        {
                            displayer.Reason = FAILED_REASON.FILE_NOT_EXIST.ToString();
                        }
                        else
                        {
                            throw new Win32Exception(errorcode);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                displayer.Reason = exception.Message;
            }
            return displayer;
        }

        /// <summary>
        /// JSON form of RmDir.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRmDir(string path)
        {
            return this.RmDir(path);
        }

        /// <summary>
        /// Deletes one file, mapping errors the same way RmDir does.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(string path)
        {
            Result displayer = new Result();
            path = GetRequestObjectPath(path);
            StorageInfo info = GetInfoFromHeader();
            if (info == null)
            {
                displayer.Success = false;
                displayer.Reason = FAILED_REASON.NOT_AUTHORIZED.ToString("f");
                return displayer;
            }
            path = GetRealPath(path, info);
            try
            {
                using (new Impersonation(info.storageusername, info.secretkey, path))
                {
                    displayer.Success = FileSys.DelFile(path);
                    if (!displayer.Success)
                    {
                        // As in RmDir, codes 2 and 3 mean the target is absent; other codes
                        // surface through the Win32Exception message.
                        int errorcode = Marshal.GetLastWin32Error();
                        if (errorcode == 2 || errorcode == 3)
                        {
                            displayer.Reason = FAILED_REASON.FILE_NOT_EXIST.ToString();
                        }
                        else
                        {
                            throw new Win32Exception(errorcode);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                displayer.Reason = exception.Message;
            }
            return displayer;
        }

        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonDeleteFile(string path)
        {
            return this.DeleteFile(path);
        }

        /// <summary>
        /// JSON form of Rename.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRename(string path, string name)
        {
            return this.Rename(path, name);
        }

        /// <summary>
        /// Renames within one directory. The new name is joined to the parent directory of the
        /// resolved source path.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(string path, string name)
        {
            Result ret = new Result();
            // A URL-decoded x-glad-newname header, when present, overrides the name query value.
            String reqnewname = HttpContext.Current.Request.Headers["x-glad-newname"];

            if (!string.IsNullOrEmpty(reqnewname))
            {
                name = HttpUtility.UrlDecode(reqnewname);
            }
           
            path = GetRequestObjectPath(path);

           StorageInfo info = GetInfoFromHeader();
            if (info == null)
            {
                ret.Success = false;
                ret.Reason = FAILED_REASON.NOT_AUTHORIZED.ToString("f");
                return ret;
            }

            path = GetRealPath(path, info);

            try
            {
                using (new Impersonation(info.storageusername, info.secretkey, path))
                {
                    // Validated inside the try, so a name with a dot-only segment comes back as
                    // Reason rather than escaping the method.
                    CheckRelativePath(name);
                    // Example: path "X\f\a\old.txt" with name "new.txt" gives "X\f\a\new.txt".
                    // With no backslash in path, name goes to MoveFile unchanged.
                    int num = path.LastIndexOf('\\');
                    if (num != -1)
                    {
                        name = path.Substring(0, num) + "\\" + name;
                    }
           
                    ret.Success = FileSys.MoveFile(path, name);
                }
            }
            catch (Exception exception)
            {
                ret.Reason = exception.Message;
            }
            return ret;
        }


        /// <summary>
        /// XML and JSON session routes both use CreateDownloadSessionCommon.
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
        /// Returns a URL rather than file data. It checks that the file exists under the storage
        /// credentials, then encrypts a ticket holding the path, user name, secret key and issue
        /// time.
        /// </summary>
        private DownloadResult CreateDownloadSessionCommon(string path)
        {
            //now send a temp authentication ticket
            String requeststring = WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];

            String requestIP = HttpContext.Current.Request.Headers["x-glad-requestip"];

            if ((requeststring != null) && (requeststring == "html4browser")) //disable old web browser - go only for client APP can use x-glad-useragent
            {
                DownloadResult runresult = new DownloadResult();
                runresult.Success = false;
                runresult.Reason = FAILED_REASON.BROWSER_NOTSUPPORTED.ToString();
                return runresult;
            }

            path = GetRequestObjectPath(path);

            StorageInfo info = GetInfoFromHeader();
            // A missing storage header is reported through StatusCode Forbidden on the result
            // object, not through Reason.
            if (info == null)
            {
                DownloadResult runresult = new DownloadResult();
                runresult.Success = false;
                runresult.StatusCode = HttpStatusCode.Forbidden;
                return runresult;
            }

            path = GetRealPath(path, info);

            try
            {
                //explict check to send out the file not found call
                using (new Impersonation(info.storageusername, info.secretkey, path))
                {

                    // Existence is checked inside the impersonation scope, so it reflects what the
                    // storage account can see; the ticket is built after the scope closes.
                    if (!FileSys.FileExists(path))
                    {
                        DownloadResult runresult = new DownloadResult();
                        runresult.Success = false;
                        runresult.Reason = FAILED_REASON.FILE_NOT_EXIST.ToString();
                        return runresult;
                    }
                }

                // Ticket layout is four newline-separated fields: resolved path, storage user
                // name, secret key, and local time in the sortable "s" pattern
                // yyyy-MM-ddTHH:mm:ss.
                string info2 = path;
               
                info2 += "\n";
                info2 += info.storageusername;
                info2 += "\n";
                info2 += info.secretkey;
                info2 += "\n";
                info2 += DateTime.Now.ToString("s");

                info2 = AccessTicket.Encrypt(info2, 1);
                // Every '+' in the encrypted text becomes ':', since a '+' left in a query string
                // is read back as a space.
                info2 = info2.Replace('+', ':');
                DownloadResult ret = new DownloadResult();

                // The t query value carries the ticket to filesvr.dn on the host from
                // GetExternalDNS.
                ret.Url = GetExternalDNS() + "/storage/filesvr.dn?t=" + info2;
                ret.Success = true;
                return ret;
            }
            catch (Exception exception)
            {
                // Failures go on the result object as BadRequest plus the message; the HTTP
                // response itself is not changed here.
                DownloadResult runresult = new DownloadResult();
                runresult.StatusCode = HttpStatusCode.BadRequest;
                runresult.StatusDescription = exception.Message;

                runresult.Success = false;
                runresult.Reason = exception.Message;
                return runresult;
            }
        }

        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {
            Result ret = new Result();
            return null;
        }

        /// <summary>
        /// JSON and XML upload-session routes both forward to UploadFile.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            return this.UploadFile(path, useragent);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(string path, string useragent)
        {
            return this.UploadFile(path, useragent);
        }

        /// <summary>
        /// Issues an upload URL rather than receiving data. The ticket has the same four-field
        /// layout and ':' substitution as the download ticket but points at filesvr.up, and no
        /// existence check is made.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult UploadFile(string path, string useragent)
        {
            UploadResult response = new UploadResult();
            response.IsHomeDirectory = true;
            String requestIP = HttpContext.Current.Request.Headers["x-glad-requestip"];

            path = GetRequestObjectPath(path);
           StorageInfo info = GetInfoFromHeader();
           // Without the storage header only Status is set, to "Forbidden"; Success and Url stay
           // as constructed.
           if (info == null)
            {
                response.Status = HttpStatusCode.Forbidden.ToString();
                return response;
             }

            path = GetRealPath(path, info);

            try
            {
                string info2 = path;
               
                info2 += "\n";
                info2 += info.storageusername;
                info2 += "\n";
                info2 += info.secretkey;
                info2 += "\n";
                info2 += DateTime.Now.ToString("s");

                info2 = AccessTicket.Encrypt(info2, 1);
                info2 = info2.Replace('+', ':');

                response.Url = GetExternalDNS() + "/storage/filesvr.up?t=" + info2;

                response.Success = true;
            }
            catch (Exception exception)
            {
                // Unlike the download session, a failure here sets the real HTTP response to 400
                // and also fills Status and NextStep.
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = exception.Message;
                response.Status = "fail";
                response.NextStep = exception.Message;
            }
            return response;
        }


        /// <summary>
        /// GetRealPath sits inside the try here, so a path rejected by CheckRelativePath comes back
        /// as Reason with Success false.
        /// </summary>
        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
        public BasicFileInfo GetBasicFileInfo(string path)
        {
            BasicFileInfo ret = new BasicFileInfo();
            path = GetRequestObjectPath(path);
            StorageInfo info = GetInfoFromHeader();
            if (info == null)
            {
                ret.Success = false;
                ret.Reason = FAILED_REASON.NOT_AUTHORIZED.ToString("f");
                return ret;
            }
            try
            {
                path = GetRealPath(path, info);
                using (new Impersonation(info.storageusername, info.secretkey, path))
                {
                    ret = FileSys.GetFileInfo(path);
                }
            }
            catch (Exception exception)
            {
                ret.Success = false;
                ret.Reason = exception.Message;
                return ret;
            }
            return ret;
        }

        /*** New Interface Methods ***/
        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            // Second diagnostic reply with the request URL and caller address, the one IVelteZo
            // declares.
            String clientip = GetIPAddressString();
            string text = HttpContext.Current.Request.Url.AbsoluteUri;
            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IGladientStorage brasavex @ " + clientip;
        }

        /// <summary>
        /// Session token forwarded as is to the user-management client in SignupService.
        /// </summary>
        private static String GetTokenFromHeader()
        {
            String t = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
            return t;
        }


        /// <summary>
        /// System token that SignupService checks before doing anything else.
        /// </summary>
        private static String GetSysTokenFromHeader()
        {
            String t = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
            return t;
        }

        /// <summary>
        /// Configure the Service Key on external device
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SignupService(String DomainUser, String Descriptor, String WcfEndPoint)
        {
            // Steps: system token check, a user metadata lookup through UserMgmtLib at the
            // caller-given WcfEndPoint, then one of two ways to build a VelteZoDescriptor. Its XML
            // is returned in Context with Success true.
            Result ry = new Result();

            if (!AccessTicket.CheckSystemToken(GetSysTokenFromHeader()))
            {
                ry.Success = false;
                ry.Reason = FAILED_REASON.FILE_PERMISION_DENIED.ToString();
                return ry;
            }

            String CurrentRequestSessionToken = GetTokenFromHeader();
            
            if (String.IsNullOrEmpty(DomainUser))
            {
                // An empty DomainUser becomes "." before the metadata lookup.
                DomainUser = "."; //self share
            }

            // Keeps the request URI up to and including its last slash, so a URI ending
            // ".../svc/signupservice" keeps ".../svc/". This becomes the descriptor's Endpoint.
            String endpoint = HttpContext.Current.Request.Url.AbsoluteUri; //the post message point - for webday
            int endslash = endpoint.LastIndexOf("/");
            if (endslash > 0)
            {
                endpoint = endpoint.Substring(0, endslash+1);
            }

            UserMgmtLib client = new UserMgmtLib(WcfEndPoint);
            client.x_glad_token = CurrentRequestSessionToken;

            MetaResult r = client.User_GetMeta(DomainUser, Common.HomeStorageServiceString, "service_storage");
            // A failed lookup returns at once, carrying the lookup's Reason.
            if (!r.Success)
            {
                ry.Reason = r.Reason;
                return ry;
            }

            String message = r.Reason;

            SignupInfo info = new SignupInfo();
            // The signup descriptor XML decides the branch through BringOwnAccount and supplies
            // keys, bucket, folder, access point and ServiceGuid.
            info.fromXml(Descriptor);

            VelteZoDescriptor GSD = null;

            // Own-account branch: credentials, bucket, folder and access point come from the
            // signup descriptor. Documents and Pictures are created with those same credentials.
            if (info.BringOwnAccount) //we have to input keys
            {
                GSD = new VelteZoDescriptor();
                GSD.UserName = info.AccessKeyId;
                GSD.SecretKey = info.SecretKey;
                GSD.Bucket = info.Bucket;

                // A bucket of the form auth:::name is split, so "k:::b" gives AccessKeyId "k" and
                // Bucket "b". F must be above zero, so a value starting with ":::" or lacking it
                // stays whole.
                int F = info.Bucket == null ? -1 : info.Bucket.IndexOf(":::");
                if (F > 0)
                {
                    String auth = info.Bucket.Substring(0,F);
                    String bucket = info.Bucket.Substring(F+3);
                    GSD.AccessKeyId  = auth;
                    GSD.Bucket = bucket;
                }
                
                GSD.Folder = info.Folder;
                GSD.AccessPoint = info.AuthUrl;

                StorageInfo info2 = new StorageInfo();
                info2.GSD = GSD;

                MkdirInternal("Documents", info2);
                MkdirInternal("Pictures", info2);
            }
            else //create one in selected cluster
            {
                // Shared-account branch: a new GUID folder and Documents and Pictures inside it
                // are created with credentials read from four settings.
                GSD = new VelteZoDescriptor();
                String rndfolder = Guid.NewGuid().ToString();

                String userName = Utils.GetTallanorSetting("BrasavexUserName"); 
                String secret = Utils.GetTallanorSetting("BrasavexSecret"); 
                
                String auth =  Utils.GetTallanorSetting("BrasavexAppKey"); 
                
                String bucket = Utils.GetTallanorSetting("BrasavexAppName");

                VelteZoDescriptor XGSD = new VelteZoDescriptor();
                XGSD.UserName = userName;
                XGSD.AccessKeyId = auth;
                XGSD.SecretKey = secret;
                XGSD.Bucket = bucket;

                StorageInfo info2 = new StorageInfo();
                info2.GSD = XGSD;

                MkdirInternal(rndfolder, info2);
                MkdirInternal(rndfolder + "/Documents", info2);
                MkdirInternal(rndfolder + "/Pictures", info2);

                // The returned descriptor names only the GUID folder and a fixed AccessKeyId
                // marker, with SecretKey and Bucket null, so the shared credentials stay out of
                // the returned XML.
                GSD.AccessKeyId = "*brasavex";
                GSD.SecretKey = null;
                GSD.Bucket = null;
                GSD.Folder = rndfolder;
            }

            GSD.ServiceType = 9;
            GSD.Endpoint = endpoint;

            // An empty ServiceGuid from the signup descriptor falls back to a default GUID from
            // Common.
            if (info.ServiceGuid == Guid.Empty)
                info.ServiceGuid = Common.NivanixPlugin;

            GSD.Guid = info.ServiceGuid.ToString();

            String Descr = GSD.toXml();

            ry.Context = Descr;

            ry.Success = true;
            return ry;
        }


        /// <summary>
        /// Logs the request and returns a new Result; none of the arguments are read.
        /// </summary>
        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CancelService(String Token, String DomainUser, String License)
        {
            Utils.log("Cancel Service Request");
            Result ry = new Result();
            return ry;
        }

  

    }
}
