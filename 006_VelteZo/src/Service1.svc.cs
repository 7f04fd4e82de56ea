/*
 * Exposes a per-call WCF REST service that maps folder and file operations onto an object store
 * reached through EsuApiLib, each available as an XML route and a JSON twin that simply forwards
 * to it. Every storage call first resolves the object path (the x-glad-altpath header may override
 * the route path), then builds credentials from the XML descriptor in the x-glad-storeconfig
 * header, joins the path onto the descriptor's folder, and swaps reserved characters via
 * DecoratePath before calling the store. Listings are mapped back with UndecoratePath. Downloads
 * and uploads are not streamed here: the service prepares a signed request and returns its URL,
 * method and headers so the client performs the transfer itself. SignupService creates the initial
 * folders and returns the descriptor XML that later calls carry in x-glad-storeconfig.
 */
using System;
using System.Web;
using System.Net.Mail;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Web.Security;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Xml;
using System.IO;
using user;
using EsuApiLib;
using EsuApiLib.Rest;



namespace VelteZo
{
    /// <summary>
    /// PerCall gives each request a fresh instance and the class keeps no fields, so Multiple
    /// concurrency shares no state; all per-request data is read from HttpContext.Current or
    /// WebOperationContext.Current, which the helpers below depend on.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]

    // NOTE: If you change the class name "Service1" here, you must also update the reference to "Service1" in Web.config and in the associated .svc file.  
    public class Service1 : IVelteZo, IStorageService
    {
        /// <summary>
        /// Chooses the object path for a call: a non-empty, URL-decoded x-glad-altpath header wins
        /// over the route's path, and in both cases one leading slash is stripped, so "/docs/a.txt"
        /// becomes "docs/a.txt" and "//a" becomes "/a".
        /// </summary>
        string GetRequestObjectPath(string DefaultPath)
        {
            string path = HttpUtility.UrlDecode(HttpContext.Current.Request.Headers["x-glad-altpath"]);

            if (!String.IsNullOrEmpty(path))
            {
                // Only a single leading slash is removed; callers that need none strip again or
                // let GetRealPath normalise.
                if(path.StartsWith("/"))
                 path = path.Substring(1);

                return path;
            }
            else
            {
                // The null check lets a missing route path pass through as null rather than
                // throwing on StartsWith.
                if (DefaultPath != null && DefaultPath.StartsWith("/"))
                    DefaultPath = DefaultPath.Substring(1);

                return DefaultPath;
            }
        }

        /// <summary>
        /// Diagnostic route that returns its inputs formatted back to the caller.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return String.Format("You entered: {0}, {1}", value, folder);
        }

        /// <summary>
        /// Diagnostic route reporting the request URL and the caller's address taken from the WCF
        /// remote endpoint property.
        /// </summary>
        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            string ip = GetIPAddressString();

            string phhttp = HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World @" + HttpContext.Current.Request.Url + " @  IVelteZo(atmos2 stor) @ " + ip;
        }

        /// <summary>
        /// Reads the caller's address from the remote endpoint property that WCF attaches to the
        /// incoming message; it needs an active OperationContext, so it only works inside a service
        /// call.
        /// </summary>
        public static string GetIPAddressString()
        {
            OperationContext context = OperationContext.Current;
            MessageProperties prop = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpoint = prop[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            string address = endpoint.Address;

            return address;

        }

        

        

        /// <summary>
        /// Same listing as Dir; only the wrapped-request body style and JSON response format on the
        /// attribute differ.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.WrappedRequest, ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(string path,bool folderonly)
        {
            return Dir(path, folderonly);

        }

       
  
       

        //----------- Some helper basic functions -------------------
        static string GetRealPath(string path, StorageInfo info)
        {
            // With no storage info or an empty folder the path is used unchanged, so it may lack a
            // leading slash; callers such as Dir and UploadFile add one or a trailing one
            // themselves.
            if (info == null || String.IsNullOrEmpty(info.folder))
                return path;


           // Example: folder "F" and path "docs/a.txt" give "F/docs/a.txt", then "/F/docs/a.txt";
           // a path "/x" first gives "F//x", which the replace collapses to "F/x".
           path = info.folder + "/" + path;
            path = path.Replace("//", "/");
            if (!path.StartsWith("/"))
                path = "/" + path;

            return path;
        }

        //x-glad-storeconfig
        StorageInfo GetInfoFromHeader()
        {
           // Parses the storage descriptor XML from x-glad-storeconfig; a missing header yields
           // null, which every storage route turns into INFO_MISSING (or Forbidden for download
           // and upload sessions).
           StorageInfo info = new StorageInfo();
          string safeA = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];
          if(safeA == null)  
              return null;

         VelteZoDescriptor GSD = new  VelteZoDescriptor();
         GSD.fromXml(safeA);

         // The server's own account (a "*" marker) serves only a caller with a system token.
         if (GSD.AccessKeyId == "*atmos2" && user.AccessTicket.CheckSystemToken(GetSysTokenFromHeader()) == false)
             return null;

         // The "*atmos2" marker is replaced with credentials from server settings, so the caller's
         // descriptor never carries them; SignupService writes this marker with null credentials
         // for accounts it creates on the server's store.
         if (GSD.AccessKeyId == "*atmos2")
         {
             GSD.AccessKeyId = Utils.GetTallanorSetting("Atmos2Subtenant");
             GSD.SecretKey = Utils.GetTallanorSetting("Atmos2Secret");
             GSD.Bucket = Utils.GetTallanorSetting("Atmos2UserID");
             GSD.AccessPoint = Utils.GetTallanorSetting("Atmos2AccessPoint");
         }

         // Only GSD is filled in; the folder, access point, key, bucket and secret that
         // GetRealPath and GetAtmosApi read are taken from this StorageInfo.
         info.GSD = GSD;

         return info;
        }

        /// <summary>
        /// Builds a REST client from the access point URI's host and port; the user id is the
        /// access key and bucket joined by a slash, e.g. key "sub" and bucket "u1" give "sub/u1".
        /// </summary>
        private static EsuApi GetAtmosApi(StorageInfo storInfo)
        {
            Uri u = new Uri(storInfo.accesspoint);
            EsuApiLib.EsuApi atmosApi = new EsuApiLib.Rest.EsuRestApi(u.Host, u.Port, storInfo.accesskey + "/" + storInfo.bucket,storInfo.secretkey);
        
            return atmosApi;
        }

        /// <summary>
        /// Lists one folder: the key-marker and max-keys headers page the listing, folders are
        /// returned first, then files with size, modification time, checksum and object id unless
        /// folderonly is set.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(string path, bool folderonly)
        {
           
            string key_marker = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            string max_key = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["max-keys"];

            int InMaxKeys = 0;
            // A missing or non-numeric max-keys leaves InMaxKeys at 0, which below means no limit
            // is passed to the store.
            int.TryParse(max_key, out InMaxKeys);


            path = GetRequestObjectPath(path);

            // GetRequestObjectPath already removed one slash; this removes a second, so "//a" from
            // the header ends as "a", and the stripped value is what result.Path echoes back.
            if (path != null && path.StartsWith("/"))
                path = path.Substring(1);

            DirResult result = new DirResult();
            StorageInfo storInfo = GetInfoFromHeader();
            if (storInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.INFO_MISSING.ToString("f");
                return result;
            }

            List<DirectoryEntry>  entries =null;

            EsuApi atmosApi = GetAtmosApi(storInfo);
            string realPath = GetRealPath(path, storInfo);
            // The root is listed as "/" and any other folder gets a trailing slash, because the
            // store addresses a directory by a path ending in "/"; "docs" becomes "/F/docs/" with
            // folder "F".
            if(String.IsNullOrEmpty(realPath))
                realPath="/";

            if(!realPath.EndsWith("/"))
                realPath +="/";

            ListOptions lo = new ListOptions();
            try
            {
                // get a listing of the objects matching the path prefix
                ObjectPath op = new ObjectPath(DecoratePath(realPath));

                lo.IncludeMetadata = true;

                if (InMaxKeys != 0)
                    lo.Limit = InMaxKeys;

                // The marker from a previous truncated response resumes the listing where that
                // page ended.
                if (!String.IsNullOrEmpty(key_marker))
                    lo.Token = key_marker;
                

                entries = atmosApi.ListDirectory(op, lo);

            }
            catch (EsuException ee)
            {
                // Error code 1003 is reported as an empty folder with Success true instead of an
                // error; any other failure returns Success unset and the exception text as Reason.
                if (ee.Code == 1003)
                {
                    entries = new List<DirectoryEntry>();
                }
                else
                {
                    result.Reason = ee.Message;
                    return result;
                }
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
                return result;
            }

            // ListDirectory leaves a continuation token in lo.Token when more entries remain; a
            // non-empty token marks the result truncated and becomes the next key-marker,
            // otherwise Marker is "".
            result.IsTruncated = !String.IsNullOrEmpty(lo.Token);
            result.Marker = lo.Token ?? "";
            result.Path = path;
            result.Contents = new List<FileNode>();

            foreach (DirectoryEntry entry in entries)
            {
                // First pass adds only named directory entries, undecorated so stored ':' '*' '"'
                // come back as '@' '#' '^'.
                string strFileName = entry.Path.GetFileName();
                if (entry.Type == "directory" && !String.IsNullOrEmpty(strFileName))
                {
                    strFileName = UndecoratePath(strFileName);


                    FileNode fn = new FileNode(strFileName);
                    fn.IsFolder = true;

                    result.Contents.Add(fn);
                }
            }

            // A folder-only request stops after the directory pass with Success true.
            if (folderonly)
            {
                result.Success = true;
                return result;
            }


            foreach (DirectoryEntry entry in entries)
            {
                if (entry.Type == "directory")
                    continue;

                FileNode node = new FileNode();
                string FileNmae = entry.Path.GetFileName();

                // An entry with an empty file name is the listed folder itself and is skipped.
                if (FileNmae.Length == 0) //This IS The Dir
                    continue;


                 FileNmae = UndecoratePath(FileNmae);
                node.Key = FileNmae;

                MetadataList mdlist = entry.SystemMetadata;
                    // Unparsable size yields 0; DateTime.TryParse overwrites dt either way, so an
                    // unparsable mtime gives DateTime.MinValue, and the string is formatted in the
                    // server's current culture.
                    foreach (Metadata md in mdlist)
                    {
                        if (md.Name == "size")
                        {
                            long size = 0L;
                            Int64.TryParse(md.Value, out size);
                            node.Size = size;
                        }
                        else if (md.Name == "mtime")
                        {
                            DateTime dt = DateTime.Now;
                            DateTime.TryParse(md.Value, out dt);
                            node.LastModified = dt.ToString();
                        }
                        else
                        {
                            // Any metadata name other than size, mtime and objectid sets IsFolder
                            // false, including the checksum entry that also sets ETag.
                            if (md.Name == "x-emc-wschecksum")
                            {
                                node.ETag = md.Value;
                            }

                            if (md.Name == "objectid")
                            {
                                node.SPVendorData = md.Value; 
                            }
                            else node.IsFolder = false;
                        }

                    }

                result.Contents.Add(node);
            }

            result.Success = true;
            return result;
        }



        /// <summary>
        /// Creates a folder at the request path under the descriptor's folder; the JSON route
        /// forwards here.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result MkDir(string path)
        {
            path = GetRequestObjectPath(path);

            StorageInfo storInfo = GetInfoFromHeader();
            if (storInfo == null)
            {
                Result result = new Result();
                result.Success = false;
                result.Reason = FAILED_REASON.INFO_MISSING.ToString("f");
                return result;
            }

            return MkdirInternal(path, storInfo);
        }

        /// <summary>
        /// Shared by MkDir and SignupService; an empty path counts as success without calling the
        /// store, and any exception becomes Reason with Success left unset.
        /// </summary>
        public static Result MkdirInternal(string path, StorageInfo StorageInfo)
        {
            Result result = new Result();
   

            try
            {
                if (String.IsNullOrEmpty(path))
                {
                    result.Success = true;
                    return result;
                }
                string realPath = GetRealPath(path, StorageInfo);
                // The trailing slash makes CreateObjectOnPath create a directory object rather
                // than an empty file.
                if(!realPath.EndsWith("/"))
                    realPath+="/";

                EsuApi atmosApi = GetAtmosApi(StorageInfo);
                realPath = DecoratePath(realPath);
                ObjectPath op = new ObjectPath(realPath);

                atmosApi.CreateObjectOnPath(op, null, null, null, null);
                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(string path)
        {
         return  MkDir(path);
        }

         /// <summary>
         /// Deletes a folder only when it holds no subfolders, deleting its files first and then
         /// the folder object itself.
         /// </summary>
         [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
         public Result RmDir(string path)
           {
               path = GetRequestObjectPath(path);

               Result result = new Result();
               StorageInfo storInfo = GetInfoFromHeader();
               if (storInfo == null)
               {
                   result.Success = false;
                   result.Reason = FAILED_REASON.INFO_MISSING.ToString("f");
                   return result;
               }

               try
               {
                   EsuApi atmosApi = GetAtmosApi(storInfo);
                   // Counts deletions; after the 100th the call stops with TOO_MANY_ITEMS and
                   // leaves the folder object, so with exactly 100 files all are removed yet the
                   // result still reports TOO_MANY_ITEMS, and a repeat call finds the folder empty
                   // and deletes it.
                   int i = 100;

                   // GetRealPath plus "/" addresses the directory; a path that already ended in
                   // "/" gets "//" here, since this route does not collapse it.
                   string realPath = DecoratePath(GetRealPath(path, storInfo) + "/");
                   

                    ObjectPath op = new ObjectPath(realPath );
                   ListOptions lo= new ListOptions();
                   lo.IncludeMetadata = false;

                   List<DirectoryEntry> entries;
                   entries = atmosApi.ListDirectory(op, lo);


                   bool bFolder = false;

                   // Any subdirectory entry aborts with DIR_NOT_EMPTY before anything is deleted,
                   // so nested folders must be removed bottom-up by the client.
                   foreach (DirectoryEntry entry in entries)
                   {
                       if (entry.Type == "directory" )
                       {
                           bFolder = true;
                           break;
                       }

                   }

                   if (bFolder)
                   {
                       result.Success = false;
                       result.Reason = FAILED_REASON.DIR_NOT_EMPTY.ToString("f");
                       return result;
                   }



                   foreach (DirectoryEntry entry in entries)
                   {
                       // Files are deleted by object id from the listing, not by path.
                       atmosApi.DeleteObject(entry.Id);
                       i--;
                       if (i <= 0)
                       {
                           result.Success = false;
                           result.Reason = FAILED_REASON.TOO_MANY_ITEMS.ToString("f");
                           return result;
                       }
                     }

                   // The folder object goes last, once its entries are gone.
                   atmosApi.DeleteObject(op);

                   result.Success = true;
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

        /// <summary>
        /// Deletes one object at the decorated real path; the store's error message is returned as
        /// Reason on failure.
        /// </summary>
        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(string path)
        {
            Result result = new Result();


            path = GetRequestObjectPath(path);

            StorageInfo storInfo = GetInfoFromHeader();
            if (storInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.INFO_MISSING.ToString("f");
                return result;
            }

            try
            {
               EsuApi atmosApi = GetAtmosApi(storInfo);
               ObjectPath op = new ObjectPath(DecoratePath(GetRealPath(path, storInfo)));
               atmosApi.DeleteObject(op);
               result.Success = true;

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
        public Result JsonRename(string path,string name)
        {
            return Rename(path, name);
        }

        /// <summary>
        /// Renames an object within its parent folder; the new name may come from the
        /// x-glad-newname header, which overrides the query value.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}", BodyStyle = WebMessageBodyStyle.Wrapped, ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(string path,string name)
        {
            Result result = new Result();

            string renameHeadder = HttpContext.Current.Request.Headers["x-glad-newname"];
            if(!String.IsNullOrEmpty(renameHeadder))
                name = HttpUtility.UrlDecode(renameHeadder);

            path = GetRequestObjectPath(path);
           

            StorageInfo storInfo = GetInfoFromHeader();
            if (storInfo == null)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.INFO_MISSING.ToString("f");
                return result;
            }

            // Decorating both old path and new name keeps them in the same reserved-character form
            // the store holds.
            path = DecoratePath(GetRealPath(path, storInfo));

            string POSTString = path +"/";


            try
            {
                name = DecoratePath(name);
                int lastSep = path.LastIndexOf('/');


                string newPath = name;

                // Example: path "/F/docs/a.txt" has its last '/' at index 7, so newPath is
                // "/F/docs/" plus the new name; a separator at index 0 or none leaves newPath as
                // the bare name.
                if (lastSep > 0)
                {
                    // Path = "childfolder/test.txt"
                    // lastSep = 11;
                    // newPath = "childfolder/" + name


                     newPath = path.Substring(0, lastSep + 1) + name;
                     POSTString = path.Substring(lastSep + 1) + "/";
                     
                }

                EsuApi atmosApi = GetAtmosApi(storInfo);
                ObjectPath opOld = new ObjectPath(path);
                ObjectInfo OI=null;
                // GetObjectInfo failing for the plain path is taken to mean the target is a
                // folder, whose object lives at the path with a trailing slash.
                try
                {
                    OI = atmosApi.GetObjectInfo(opOld);
                }
                catch (Exception e) { }
                
                if(OI!=null)
                {
                ObjectPath opNew = new ObjectPath(newPath);

                // The final false passes no overwrite, so an existing object at the new path makes
                // the store raise an error that ends up in Reason.
                atmosApi.Rename(opOld, opNew, false);
                }
                else
                {
                   // Folder rename moves the directory object by renaming "old/" to "new/".
                   ObjectPath opOld2 = new ObjectPath(path + "/");
                    ObjectPath opNew2 = new ObjectPath(newPath + "/");
                    atmosApi.Rename(opOld2, opNew2, false);
                }

                result.Success = true;
            }
            catch (Exception e)
            {
                result.Reason = e.Message;
            }
            return result;
        }


        //--------------------- Download -----------------------------------------------
        [WebGet(UriTemplate = "session/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult CreateDownloadSession(string path)
        {
            return this.CreateDownloadSessionCommon(path);
        }

        [WebGet(UriTemplate = "jsonsession/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Json)]
        public DownloadResult JsonCreateDownloadSession(string path)
        {
            return this.CreateDownloadSessionCommon(path);
        }

         /// <summary>
         /// Prepares a read of the object and returns the signed URL and headers so the client
         /// fetches the content directly; nothing is streamed through this service.
         /// </summary>
         DownloadResult CreateDownloadSessionCommon(string path)
        {
              string userAgentForDownload = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];

              DownloadResult result = new DownloadResult();

              // Clients marked "html4browser" are refused with DOWNLOAD_NOAUTH before any header
              // or path is examined, as they cannot send the returned headers.
              if (userAgentForDownload != null && userAgentForDownload=="html4browser")
              {

                  result.Success = false;
                  result.Reason = FAILED_REASON.DOWNLOAD_NOAUTH.ToString("f");
                  return result ;
              }

            path = GetRequestObjectPath(path);

            if (path != null && path.StartsWith("/"))
                path = path.Substring(1);

            StorageInfo storInfo = GetInfoFromHeader();
            // Missing storage info here reports Forbidden through StatusCode instead of a Reason
            // code.
            if (storInfo == null)
            {
                result.Success = false;
                result.StatusCode = System.Net.HttpStatusCode.Forbidden;
                return result;
            }

            string realPath = GetRealPath(path, storInfo);
            

            try
            {
                EsuApi atmosApi = GetAtmosApi(storInfo);

                // Unlike Dir, no trailing slash is added, so the path addresses an object, not a
                // folder.
                if(!realPath.StartsWith("/"))
                    realPath ="/"+ realPath;

                ObjectPath op = new ObjectPath(DecoratePath(realPath));
               // ReadObjectNoAction returns an unsent HttpWebRequest; its URI and every header,
               // which the client must replay, are copied into Url and Meta.
               System.Net.HttpWebRequest request  = atmosApi.ReadObjectNoAction(op);
                result.Success = true;
                result.Url = request.RequestUri.AbsoluteUri;
                result.StatusCode = System.Net.HttpStatusCode.OK;
                result.Meta = new List<NamedValue>();
                foreach (var key in request.Headers.AllKeys)
                {
                    var nv = new NamedValue();
                    nv.Name = key;
                    nv.Value = request.Headers[key];
                    result.Meta.Add(nv);
                }

            }
              
            catch (Exception e)
            {
                // Failures are reported in the result's StatusCode and description; the HTTP
                // response status itself is left unchanged.
                result.StatusCode = System.Net.HttpStatusCode.BadRequest;
                result.StatusDescription = e.Message;
                result.Success = false;
                result.Reason = e.Message;
            }

            return result;
        }

        [WebGet(UriTemplate = "file/{*path}", BodyStyle = WebMessageBodyStyle.Bare, ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {
            return null;
        }

       
        //------------------- Upload -----------------------

        [WebInvoke(Method = "PUT", UriTemplate = "jsonsession/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            // Same upload preparation as UploadFile, returned as JSON.
            return UploadFile(path, useragent);

        }

        /// <summary>
        /// XML route for the same upload preparation as UploadFile.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(string path, string useragent)
        {
            return UploadFile(path, useragent);
        }

        /// <summary>
        /// Prepares an upload: makes sure an object exists at the path, then returns a signed
        /// create or update request (URL, method, headers) that the client sends itself, with
        /// NextStep WEBDAV.
        /// </summary>
        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}", BodyStyle = WebMessageBodyStyle.Bare, RequestFormat = WebMessageFormat.Xml, ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult  UploadFile(string path, string useragent)
        {
          
             

            // by default, the redirect URL will be set to home directory
            UploadResult result = new UploadResult();
            result.IsHomeDirectory = true;

            path = GetRequestObjectPath(path);

            StorageInfo storInfo = GetInfoFromHeader();
            if (storInfo == null)
            {
                // Missing storage info returns the text "Forbidden" as Status while the HTTP
                // status stays unchanged.
                result.Status = HttpStatusCode.Forbidden.ToString();
                return result;
            }


            try
            {
                string realPath = GetRealPath(path, storInfo);

                if(!realPath.StartsWith("/"))
                 realPath ="/"+ realPath;

                // Success values are set before the store is contacted; the catch below overwrites
                // the HTTP status with BadRequest and Status with "fail".
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
                result.Status = "continue";
                result.Success = true;

                EsuApi atmosApi = GetAtmosApi(storInfo);

                realPath = DecoratePath(realPath);
                ObjectPath op = new ObjectPath(realPath);
                ObjectInfo oi = null;
                try
                {
                    // Error code 1003 from GetObjectInfo leads to creating an empty object and
                    // reading its info again; any other error, or a failed re-read, leaves oi
                    // null.
                    oi = atmosApi.GetObjectInfo(op);
                }
                catch (EsuException ee)
                {
                    if (ee.Code == 1003)
                    {
                        atmosApi.CreateObjectOnPath(op, null, null, null, null);

                        try
                        {
                            oi = atmosApi.GetObjectInfo(op);
                        }
                        catch (Exception e)
                        { }
                    }

                }
                catch (Exception e)
                {
                }

                System.Net.HttpWebRequest request = null;
                // With no object info a create request is prepared, otherwise an update of the
                // existing object, so the client's request matches what the store expects.
                if (oi == null)
                {
                    request = atmosApi.CreateObjectOnPathNoAction(op,null);
                }
                else
                {
                    request = atmosApi.UpdateObjectNoAction(op, null, null, null, null, null);
                }

                result.IsHomeDirectory = true;
                result.Status = "continue";

                result.Success = true;

                result.NextStep = NEXT_STEP.WEBDAV.ToString("f");
                result.Url = request.RequestUri.AbsoluteUri;
                result.Method = request.Method;

                result.Meta = new List<NamedValue>();

                bool contentType = false;
                bool contentMD5 = false;
                bool contentDate = false;

                foreach (var key in request.Headers.AllKeys)
                {
                    var nv = new NamedValue();
                    nv.Name = key;
                    nv.Value = request.Headers[key];

                    result.Meta.Add(nv);

                    // Header names are compared in lower case to note which of Content-Type,
                    // Content-MD5 and Date the prepared request already carries.
                    if(key.ToLower() =="content-type")
                        contentType = true;
                    else if(key.ToLower() =="content-md5")
                        contentMD5 = true;
                    else if(key.ToLower()=="date")
                        contentDate = true;
                }

                // Absent Content-Type and Date still appear in Meta with empty values, so the
                // client always receives those names.
                if(!contentType)
                {
                   var nv = new NamedValue();
                   nv.Name = "Content-Type";
                 nv.Value = "";
                 result.Meta.Add(nv);

                }

                 if(!contentMD5)
                {
                   var nv = new NamedValue();
                   nv.Name = "Content-MD5";
                 nv.Value = "";
                 result.Para.Add(nv);

                }

                  if(!contentDate)
                {
                   var nv = new NamedValue();
                   nv.Name = "Date";
                 nv.Value = "";
                 result.Meta.Add(nv);
                }

            }
            catch (Exception e)
            {
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
                result.Status = "fail";
                result.NextStep = e.Message;
            }

            return result;

        }

        /// <summary>
        /// Maps '@' to ':', '#' to '*' and '^' to '"' before a path reaches the store;
        /// UndecoratePath reverses it, so a stored name that already had ':' lists back with '@'.
        /// </summary>
        private static string DecoratePath(string path)
        {
             string retStr=path.Replace('@', ':');
             retStr = retStr.Replace('#', '*');
             retStr = retStr.Replace('^', '"');
             return retStr;
        }

        /// <summary>
        /// Inverse of DecoratePath, applied to names coming out of a listing.
        /// </summary>
        private static string UndecoratePath(string path)
        {
           string retStr=  path.Replace(':', '@');
            retStr = retStr.Replace('*', '#');
            retStr = retStr.Replace('"', '^');
            return retStr;
        }

        //--------file info -------

         [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}", BodyStyle = WebMessageBodyStyle.WrappedResponse, ResponseFormat = WebMessageFormat.Xml)]
         public BasicFileInfo GetBasicFileInfo(string path)
        {
            // Reads the object's system metadata to report size, modification time and checksum;
            // any failure, a missing object included, returns Success false with FileExist unset.
            BasicFileInfo result = new BasicFileInfo();

            path = GetRequestObjectPath(path);


             StorageInfo storInfo = GetInfoFromHeader();
            if (storInfo == null)
            {
                result.Success = false;
                result.Reason  = FAILED_REASON.INFO_MISSING.ToString("f");
                return result;
            }
            


            try
            {
                // No slash is added, so with an empty folder the path reaches ObjectPath exactly
                // as GetRequestObjectPath left it.
                string realPath = GetRealPath(path, storInfo);

                EsuApi atmosApi = GetAtmosApi(storInfo);
                ObjectPath op = new ObjectPath(DecoratePath(realPath));


                MetadataList mdList = atmosApi.GetSystemMetadata(op, null);

                result.Success = true;
                result.FileExist = true;

                foreach (Metadata md in mdList)
                {
                    if (md.Name == "size")
                    {
                        long size = 0L;
                        Int64.TryParse(md.Value, out size);
                        result.Size = size;
                    }
                    else if (md.Name == "mtime")
                    {
                        // Same parsing as in Dir: unparsable size gives 0 and unparsable mtime
                        // gives DateTime.MinValue.
                        DateTime dt = DateTime.Now;
                        DateTime.TryParse(md.Value, out dt);
                        result.LastModified = dt.ToString();
                    }
                    else if (md.Name == "x-emc-wschecksum")
                    {
                        result.ETag = md.Value;
                       
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                result.Success = false;
                result.Reason = e.Message;
                 return result;
            }

        }

        //--------Helper function ----------------------



         [WebGet(UriTemplate = "helloworld2")]
         public string HelloWorld2()
        {
            // Diagnostic route like HelloWorld with a different label.
            string ip = GetIPAddressString();

            string phhttp = HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World2 @ GHelper " + HttpContext.Current.Request.Url + " @  IMelbevexStorage @ " + ip;
        }

        /// <summary>
        /// Returns the caller's user token header, passed on to the user-management client in
        /// SignupService.
        /// </summary>
        static string GetTokenFromHeader()
         {
             string  headder = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];
             return headder;
         }

        /// <summary>
        /// Returns the system token header that SignupService and the "*atmos2" descriptor check
        /// with AccessTicket.CheckSystemToken.
        /// </summary>
        static string GetSysTokenFromHeader()
         {
             string  headder = System.ServiceModel.Web.WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];
             return headder;
         }

        /// <summary>
        /// Registers a storage service for a user: requires a valid system token, checks the user's
        /// metadata through UserMgmtLib, creates starting folders and returns the storage
        /// descriptor XML in Result.Context.
        /// </summary>
        [WebInvoke(UriTemplate = "signupservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
           
            Result result  = new Result();

            string theSysToken = GetSysTokenFromHeader();


            if (user.AccessTicket.CheckSystemToken(theSysToken) == false)
            {
                result.Success = false;
                result.Reason = FAILED_REASON.SYSTEMTOKEN_INVALID.ToString();
                return result;

            }

            string theToken = GetTokenFromHeader();

            


            // An empty user name is replaced with ".", which is passed as-is to User_GetMeta.
            if (String.IsNullOrEmpty(DomainUser))
                DomainUser = ".";

            // So we need to know the service EndPoint
            //We want the web servier enpoint which is My service EndPoint minus the GSReg service location at the end
            string estring = HttpContext.Current.Request.Url.AbsoluteUri;

            // Keeps the request URL up to and including its last slash, e.g.
            // ".../a/Service1.svc/signupservice" becomes ".../a/Service1.svc/", which is stored as
            // the descriptor's Endpoint.
            int safeLastIndex = estring.LastIndexOf("/");
            if (safeLastIndex > 0)
            {
                estring = estring.Substring(0, safeLastIndex + 1);
            }
            
            UserMgmtLib acct = new UserMgmtLib(WcfEndPoint);
            acct.x_glad_token = theToken;


            user.MetaResult mr = acct.User_GetMeta(DomainUser, user.Common.HomeStorageServiceString, "service_storage");

            // A failed metadata lookup returns its Reason with Success left unset, before any
            // folder is created.
            if (mr.Success == false)
            {
                result.Reason = mr.Reason;
                return result;
            }

            string strOri = mr.Reason;

            SignupInfo descSI = new SignupInfo();

            descSI.fromXml(Descriptor);

            VelteZoDescriptor GSD = null;

            // With the caller's own account, its credentials go into the descriptor; when no
            // folder was given, "TallanorFolder" is created and recorded, and "Documents" and
            // "Pictures" are created as well.
            if (descSI.BringOwnAccount)
            {
                GSD = new VelteZoDescriptor();
                GSD.AccessKeyId = descSI.AccessKeyId;
                GSD.SecretKey = descSI.SecretKey;
                GSD.Bucket = descSI.Bucket;
                GSD.Folder = descSI.Folder;
                GSD.AccessPoint = descSI.AuthUrl;



                StorageInfo StorageInfo = new StorageInfo();
                StorageInfo.GSD = GSD;

                if (String.IsNullOrEmpty(descSI.Folder))
                {
                    MkdirInternal("TallanorFolder", StorageInfo);
                    GSD.Folder = "TallanorFolder";
                }

                MkdirInternal("Documents", StorageInfo);
                MkdirInternal("Pictures", StorageInfo);

                

            }
            else //This is Atmos
            {
                GSD = new VelteZoDescriptor();


                // Otherwise a new GUID names the user's folder on the store configured in server
                // settings, so each signup gets a distinct folder there.
                string FolderName = System.Guid.NewGuid().ToString();

        
                string Atmos2Subtenant = Utils.GetTallanorSetting("Atmos2Subtenant");
                string Atmos2Secret = Utils.GetTallanorSetting("Atmos2Secret");
                string Atmos2UserID = Utils.GetTallanorSetting("Atmos2UserID");
                string Atmos2AccessPoint = Utils.GetTallanorSetting("Atmos2AccessPoint");



               

                VelteZoDescriptor GSDAtmosTest = new VelteZoDescriptor();

                GSDAtmosTest.AccessKeyId = Atmos2Subtenant;
                GSDAtmosTest.SecretKey = Atmos2Secret;
                GSDAtmosTest.Bucket = Atmos2UserID;

                GSDAtmosTest.AccessPoint = Atmos2AccessPoint;

                StorageInfo StorageInfo = new StorageInfo();
                StorageInfo.GSD = GSDAtmosTest;

                // The user folder is created before its Documents and Pictures children.
                MkdirInternal(FolderName, StorageInfo);
                MkdirInternal(FolderName + "/Documents", StorageInfo);
                MkdirInternal(FolderName + "/Pictures", StorageInfo);




                // The returned descriptor holds the "*atmos2" marker instead of credentials, so
                // later calls get the server's credentials only through GetInfoFromHeader, which
                // then requires a system token.
                GSD.AccessKeyId = "*atmos2";
                GSD.SecretKey = null;
                GSD.Bucket = null;
                GSD.AccessPoint =null;
                GSD.Folder = FolderName;
            }


            GSD.ServiceType = 9;
            GSD.Endpoint = estring;

            // An empty service GUID in the request falls back to user.Common.Atmos1ServiceGuid.
            if (descSI.ServiceGuid == Guid.Empty)
                descSI.ServiceGuid = user.Common.Atmos1ServiceGuid;
           
            GSD.Guid = descSI.ServiceGuid.ToString();

            // This XML is in the same descriptor form that GetInfoFromHeader parses from
            // x-glad-storeconfig.
            string safeDecorator = GSD.toXml();

            result.Context = safeDecorator;
            result.Success = true;
           return result;
         
        }

        [WebInvoke(UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result CancelService(string Token, string DomainUser, string License)
        {
            Utils.log("Cancel Service Request");
            Result result = new Result();
            return result;
        }


  
    }
}
