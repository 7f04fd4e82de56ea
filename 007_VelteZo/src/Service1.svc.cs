/*
 * Exposes OpenStack/Rackspace Cloud Files storage as a REST service, with XML and JSON routes for
 * listing, creating, removing and renaming folders, deleting files, and handing out download and
 * upload sessions, plus a sign-up operation that prepares a user's storage. The storage routes
 * take the path from the URI or the x-glad-altpath header and read the account settings from the
 * x-glad-storeconfig header through GetInfoFromHeader. GetRealPath then maps the path into the
 * account's folder, and GetOpenStackConnection supplies a connection, reusing authenticated ones
 * from a static cache shared by all requests. Folders are empty marker objects whose names end in
 * "/", and listings use "/" as delimiter, so folder checks are done with prefix listings. Most
 * failures come back in the result's Success and Reason fields rather than as thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Rackspace.CloudFiles;
using Rackspace.CloudFiles.Domain;

//for http session;
//http://msdn.microsoft.com/en-us/magazine/dd942839.aspx
using System.ServiceModel.Activation;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

//webservice request response
using System.ServiceModel.Web;
using System.Security.Policy;

//httpcontext
using System.Web;

using System.IO;
using System.Net;

using user;

namespace VelteZo
{
    //use it for session state
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall,ConcurrencyMode = ConcurrencyMode.Multiple)]
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class Service1 : IVelteZo, IStorageService 
    {
        /// <summary>
        /// Shared by every per-call instance and every concurrent request, so each read and write
        /// takes a lock on the dictionary itself. Keys come from StorageInfo.CacheKey(), so
        /// requests whose storage info yields the same key share one connection.
        /// </summary>
        private static Dictionary<String, Rackspace.CloudFiles.Connection> ConnectionCache = new Dictionary<string, Rackspace.CloudFiles.Connection>();
        
        //accesspoint will be blank or a WellKnown Name
        private static Rackspace.CloudFiles.Connection GetOpenStackConnection(user.StorageInfo StorageInfo)
        {

            // A cached connection is returned only while it still reports itself authenticated.
            // Otherwise a new one is built outside the lock, so a slow authentication does not
            // block other requests, and it then replaces the stale entry. Two requests that miss
            // at the same time can each build a connection; the later store is the one kept.
            string cacheKey = StorageInfo.CacheKey();

            lock (ConnectionCache)
            {
                if (ConnectionCache.ContainsKey(cacheKey))
                {
                    Rackspace.CloudFiles.Connection conn = ConnectionCache[cacheKey];
                    if (conn != null)
                    {
                        if (conn.IsAuthenticated())
                            return conn;
                    }


                }
            }

            Rackspace.CloudFiles.Connection conn2 = GetOpenStackConnection_New(StorageInfo);
            // A null connection is not cached, so the next request for the same key tries again.
            if (conn2 != null)
            {
                lock (ConnectionCache)
                {
                    ConnectionCache[cacheKey] = conn2;
                }

            }

            return conn2;
        }


        /// <summary>
        /// The URL-decoded x-glad-altpath header, when present, overrides the path from the URI
        /// template. One leading slash is stripped from whichever is used, so "/Docs/a.txt" becomes
        /// "Docs/a.txt", ready to be joined after the account folder by GetRealPath.
        /// </summary>
        private string GetRequestObjectPath(string DefaultPath)
        {

            string AltPath = HttpUtility.UrlDecode(System.Web.HttpContext.Current.Request.Headers["x-glad-altpath"]);

            if (!string.IsNullOrEmpty(AltPath))
            {
                if (AltPath.StartsWith("/"))
                    AltPath = AltPath.Substring(1);

                return AltPath;
            }
            else
            {
                if (DefaultPath != null && DefaultPath.StartsWith("/"))
                    DefaultPath = DefaultPath.Substring(1);

                return DefaultPath;
            }
        }


        /// <summary>
        /// Diagnostic route that returns the catch-all path segment and the folder query value as
        /// text.
        /// </summary>
        [WebGet(UriTemplate = "echo/{*value}?folder={folder}")]
        public string Echo(string value, bool folder)
        {
            return string.Format("You entered: {0}, {1}", value,folder);
        }

        [WebGet(UriTemplate = "helloworld")]
        public string HelloWorld()
        {
            // Diagnostic route that echoes the request URL and the caller's address.
            string ip = GetIPAddressString();


            string AddressUsed = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World @" + System.Web.HttpContext.Current.Request.Url + " @  IVelteZo(openstack stor) @ " + ip;
        }


        /// <summary>
        /// Reads the caller's address from the WCF remote endpoint property of the incoming
        /// message. It needs OperationContext.Current, so it works only while a service call is
        /// being handled.
        /// </summary>
        public static string GetIPAddressString()
        {

            OperationContext context = OperationContext.Current;
            MessageProperties properties = context.IncomingMessageProperties;
            RemoteEndpointMessageProperty endpoint = properties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            string IP = endpoint.Address;

            return IP;
        }

        /// <summary>
        /// Same listing as Dir, including the header path override and the paging headers, but the
        /// result is serialized as JSON.
        /// </summary>
        [WebGet(UriTemplate = "jsondir/{*path}?f={folderonly}",
            BodyStyle = WebMessageBodyStyle.WrappedRequest,
            ResponseFormat = WebMessageFormat.Json)]
        public DirResult JsonDir(string path, bool folderonly)
        {

            return Dir(path, folderonly);
        }


        /// <summary>
        /// Prefixes the account's folder so that a shared account keeps each user's items under
        /// their own folder. Without info or a folder, the path passes through unchanged. For
        /// folder "f1" and path "Docs/" the result is "f1/Docs/". A path of "/Docs" would give
        /// "f1//Docs", which the Replace collapses to "f1/Docs". An empty path gives "f1/", the
        /// user's root.
        /// </summary>
        private static string GetRealPath(string path,user.StorageInfo info)
        {
            if (info == null)
                return path;

            if (string.IsNullOrEmpty(info.folder))
                return path;

            //Complete the Path
            path = info.folder + "/" + path;
            path = path.Replace("//", "/");
            return path;
        }




        /// <summary>
        /// Builds the storage settings from the XML descriptor in the x-glad-storeconfig header. A
        /// missing header, or a "*" descriptor without a valid system token, returns null. Each
        /// caller turns null into an InvalidCredentials, Forbidden or Unauthorized answer.
        /// </summary>
        private user.StorageInfo GetInfoFromHeader()
        {
            
            string ser = WebOperationContext.Current.IncomingRequest.Headers["x-glad-storeconfig"];


            user.StorageInfo info = new StorageInfo();


            if (ser == null)
            {
                return null;
            }


            user.VelteZoDescriptor desc = new VelteZoDescriptor();
            desc.fromXml(ser);

            // The server's own account (a "*" marker) serves only a caller with a system token.
            if (desc.AccessKeyId == "*" && !AccessTicket.CheckSystemToken(GetSysTokenFromHeader()))
                return null;


            // For "*", the descriptor's key, secret, bucket and access point are replaced by the
            // server's configured account, so the caller never supplies those values. The Folder
            // field is left as sent, which keeps the caller inside the folder that SignupService
            // assigned.
            if (desc.AccessKeyId == "*")
            {
                string acckey = Utils.GetTallanorSetting("AccessKey");
                string seckey = Utils.GetTallanorSetting("Secret");
                string bucket = Utils.GetTallanorSetting("Bucket");

                desc.AccessPoint = Utils.GetTallanorSetting("OpenStack_AuthUrl");
                
                // An empty setting falls back to the name RACK_US. GetOpenStackConnection_New then
                // tries it as an AuthUrl member name first and as a URI second.
                if (string.IsNullOrEmpty(desc.AccessPoint))
                    desc.AccessPoint = "RACK_US"; //Internal mean default;

                desc.AccessKeyId = acckey;
                desc.SecretKey = seckey;
                desc.Bucket = bucket;
            }

            info.GSD = desc;
            return info;
        }




        /// <summary>
        /// Lists one level of a folder. With delimiter "/" and prefix
        /// "&lt;folder&gt;/&lt;path&gt;/", the store returns that folder's files and subfolder
        /// entries but nothing deeper. Paging comes from two headers: key-marker gives the name to
        /// resume after and max-keys gives the page size.
        /// </summary>
        [WebGet(UriTemplate = "dir/{*path}?f={folderonly}",
            BodyStyle = WebMessageBodyStyle.Wrapped,
            ResponseFormat = WebMessageFormat.Xml)]
        public DirResult Dir(string path, bool folderonly)
        {
            path = GetRequestObjectPath(path);


            // GetRequestObjectPath has already removed one leading slash; this removes a second
            // one, so "//Docs" ends up as "Docs".
            if (path != null && path.StartsWith("/"))
                path = path.Substring(1);

            DirResult dirRes = new DirResult();

            user.StorageInfo info = this.GetInfoFromHeader();
            if (info == null)
            {

                dirRes.Success = false;
                dirRes.Reason = FAILED_REASON.InvalidCredentials.ToString("f");
                return dirRes;
            }


            string KeyMarker = WebOperationContext.Current.IncomingRequest.Headers["key-marker"];
            string MaxKeysHeader = WebOperationContext.Current.IncomingRequest.Headers["max-keys"];

            int maxkeys = 0;
            // A missing or non-numeric max-keys leaves maxkeys at 0, and then no Limit parameter
            // is sent.
            Int32.TryParse(MaxKeysHeader, out maxkeys);


          
            Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(info);
            Dictionary<GetListParameters, string> ParameterSet = new Dictionary<GetListParameters, string>();
            ParameterSet[GetListParameters.Delimiter] = "/";
           
            //SetMarker
            if (!string.IsNullOrEmpty(KeyMarker))
                ParameterSet[GetListParameters.Marker] = KeyMarker;

            //SetKeyForPaging
            if (maxkeys > 0)
                ParameterSet[GetListParameters.Limit] = maxkeys + "";

            // The trailing slash makes the prefix match only items inside the folder, so "Docs/"
            // excludes a sibling named "Docs2". An empty path stays empty, so the listing starts
            // at the root of the account folder.
            if (!string.IsNullOrEmpty(path))
                path = path + "/";

            ParameterSet[GetListParameters.Prefix] = GetRealPath(path,info);

            try
            {
                OpenStackDirResult res = conn.GetContainerItemListXml(info.bucket, ParameterSet);

                // A listing with no files list at all is reported as a missing folder. An empty
                // but non-null list still counts as success.
                if (res.files == null)
                {
                    dirRes.Success = false;
                    dirRes.Reason = FAILED_REASON.DirNotExist.ToString("f");
                }
                else
                {
                    dirRes.Success = true;
                    dirRes.Contents = res.files;
                }
            }
            catch (Exception ee)
            {
                // On an exception only Reason is filled in; Path is not set on this return.
                dirRes.Reason = ee.Message;
                return dirRes;
            }
            dirRes.Path = path;
            return dirRes;


        }



        /// <summary>
        /// Chooses how to authenticate from AccessPoint. An empty value uses the library's default
        /// auth URL. A value that matches an AuthUrl member name, compared case-insensitively, uses
        /// that member. Anything else is taken as a custom auth URI; new Uri throws on a string
        /// that is not a valid absolute URI, and that exception goes to the caller. The connection
        /// is built from the credentials but not checked here; GetOpenStackConnection decides
        /// whether to cache it.
        /// </summary>
        private static Rackspace.CloudFiles.Connection GetOpenStackConnection_New(user.StorageInfo StorageInfo)
        {
            
            Rackspace.CloudFiles.Utils.AuthUrl authu = Rackspace.CloudFiles.Utils.AuthUrl.Internal;
            UserCredentials cred;
            
            string AccessPoint = StorageInfo.GSD.AccessPoint;

            if (string.IsNullOrEmpty(AccessPoint))
            {
                authu = Rackspace.CloudFiles.Utils.AuthUrl.Default;

                cred = new UserCredentials(StorageInfo.accesskey, StorageInfo.secretkey, Rackspace.CloudFiles.Utils.AuthUrl.Default);
            }
            else
            {                
                try
                {
                    // Enum.Parse throws for a name that is not an AuthUrl member, which sends the
                    // value to the custom URI branch below.
                    authu = (Rackspace.CloudFiles.Utils.AuthUrl)Enum.Parse(typeof(Rackspace.CloudFiles.Utils.AuthUrl), AccessPoint, true);
                    
                    cred = new UserCredentials(StorageInfo.accesskey, StorageInfo.secretkey, authu);
                }
                catch (Exception)
                {
                    Uri UriForCustom = new Uri(AccessPoint);

                    cred = new UserCredentials(UriForCustom,StorageInfo.accesskey,StorageInfo.secretkey);
                }



            }

            Rackspace.CloudFiles.Connection conn = new Connection(cred);
            
            return conn;
        }

        ///dir/{*path}


        [WebInvoke(Method = "PUT", UriTemplate = "dir/{*path}",
             BodyStyle = WebMessageBodyStyle.Wrapped,  
            ResponseFormat = WebMessageFormat.Xml)]
        public Result MkDir(string path)
        {

            // Missing credentials give InvalidCredentials. Otherwise all the work is done by
            // MkdirInternal, which SignupService also calls directly with storage info that it
            // builds itself.
            path = GetRequestObjectPath(path);


            user.StorageInfo info = this.GetInfoFromHeader();
            if (info == null)
            {
                user.Result result = new Result();
                result.Success = false;
                result.Reason = FAILED_REASON.InvalidCredentials.ToString("f");
                return result;
            }

            return MkdirInternal(path, info);
        }

       
        //This version is used by Sign-Up Service
        public static Result MkdirInternal(string path, user.StorageInfo StorageInfo)
        {
            // Creates a folder as an empty object named "<folder>/<path>/". A null or empty path
            // succeeds at once, without contacting the store.
            Result res = new Result();


            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    res.Success = true;
                    return res;
                }


                string fullpath = path;

                // With the trailing slash, the existence check lists the folder's contents rather
                // than siblings that merely begin with the same name.
                if (!fullpath.EndsWith("/"))
                    fullpath = fullpath + "/";


                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(StorageInfo);
                Dictionary<GetListParameters, string> ParameterSet = new Dictionary<GetListParameters, string>();
                ParameterSet[GetListParameters.Delimiter] = "/";
                ParameterSet[GetListParameters.Prefix] = GetRealPath(fullpath, StorageInfo);
                OpenStackDirResult dirlist = conn.GetContainerItemListXml(StorageInfo.bucket, ParameterSet);


                // Any item under the folder means the folder already exists, even if its own
                // marker object was never written.
                if (dirlist != null && dirlist.files != null && dirlist.files.Count != 0)
                {
                    res.Success = false;
                    res.Reason = FAILED_REASON.DirAlreadyExist.ToString("f");


                    return res;
                }

                if (dirlist != null)
                {
                    // A listing that reports containSelf is also treated as an existing folder.
                    if (dirlist.containSelf)
                    {
                        res.Success = false;
                        res.Reason = FAILED_REASON.DirAlreadyExist.ToString("f");
                        return res;
                    }
                }

                // The marker key is built from path rather than fullpath, so the slash is added
                // here. The object is written with null content.
                conn.PutStorageItem(StorageInfo.bucket, null, GetRealPath(path, StorageInfo) + "/");
                res.Success = true;
            }
            catch (Exception ex)
            {
                res.Reason = ex.Message;
            }

            return res;
        }


        [WebInvoke(Method = "PUT", UriTemplate = "jsondir/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Json)]
        public Result JsonMkDir(string path)
        {
            // JSON form of MkDir with a bare body; all behaviour comes from MkDir.
            return MkDir(path);
        }


        [WebInvoke(Method = "DELETE", UriTemplate = "dir/{*path}",
            BodyStyle = WebMessageBodyStyle.Wrapped,  
            ResponseFormat = WebMessageFormat.Xml)]
        public Result RmDir(string path)
        {
            // Removes a folder only when the listing shows no subfolder. Its files are deleted one
            // at a time and then its marker object, so an error part way through leaves the folder
            // partly emptied, with the message in Reason.
            path = GetRequestObjectPath(path);
            Result res = new Result();

            user.StorageInfo info = this.GetInfoFromHeader();
            if (info == null)
            {

                res.Success = false;
                res.Reason = FAILED_REASON.InvalidCredentials.ToString("f");

                return res;
            }


            try
            {
                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(info);

                //Try check the dir
                int maxlist = 100;

                Dictionary<GetListParameters, string> ParameterSet = new Dictionary<GetListParameters, string>();
                // Only one listing of at most 100 entries is read, so only those entries are
                // checked for subfolders and deleted.
                ParameterSet[GetListParameters.Limit] = "" + maxlist;
                ParameterSet[GetListParameters.Delimiter] = "/";

                ParameterSet[GetListParameters.Prefix] = GetRealPath(path,info) + "/";

                OpenStackDirResult dirlist = conn.GetContainerItemListXml(info.bucket, ParameterSet);

                bool HaveSubItems = false;
                if (dirlist.files != null)
                {
                    foreach (FileNode node in dirlist.files)
                    {
                        if (node.IsFolder)
                        {
                            HaveSubItems = true;
                            break;
                        }
                    }
                }

                if (HaveSubItems)
                {
                    res.Success = false;
                    res.Reason = FAILED_REASON.DirHaveSubDirs.ToString("f");
                    return res;
                }


                foreach (FileNode node in dirlist.files)
                {
                    if (!node.IsFolder)
                    {
                        conn.DeleteStorageItem(info.bucket, node.RawKey);
                    }
                }

                // The folder's own marker object is deleted last, after its files.
                conn.DeleteStorageItem(info.bucket, GetRealPath(path, info) + "/");

                res.Success = true;
            }
            catch (Exception ex)
            {
                res.Reason = ex.Message;

            }

            return res;
        }


        [WebInvoke(Method = "DELETE", UriTemplate = "jsondir/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRmDir(string path)
        {
            // JSON form of RmDir; all behaviour comes from RmDir.
            return RmDir(path);
        }


        [WebInvoke(Method = "DELETE", UriTemplate = "file/{*path}",
         BodyStyle = WebMessageBodyStyle.Wrapped,  
         ResponseFormat = WebMessageFormat.Xml)]
        public Result DeleteFile(string path)
        {
            // Deletes the single object at the mapped path without checking first that it exists,
            // so any error from the store reaches Reason through the catch.
            Result res = new Result();
            path = GetRequestObjectPath(path);
            user.StorageInfo info = this.GetInfoFromHeader();
            if (info == null)
            {

                res.Success = false;
                res.Reason = FAILED_REASON.InvalidCredentials.ToString("f");
                return res;
            }


            try
            {
                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(info);
                conn.DeleteStorageItem(info.bucket, GetRealPath(path,info));
                res.Success = true;
            }
            catch (Exception ex)
            {
                res.Reason = ex.Message;
            }

            return res;
        }


        [WebInvoke(Method = "DELETE", UriTemplate = "jsonfile/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare, 
            ResponseFormat = WebMessageFormat.Json)]
        public Result JsonDeleteFile(string path)
        {
            // JSON form of DeleteFile; all behaviour comes from DeleteFile.
            return DeleteFile(path);
        }

        [WebInvoke(Method = "PUT", UriTemplate = "jsonrename/{*path}?name={name}",
           BodyStyle = WebMessageBodyStyle.Bare,
           ResponseFormat = WebMessageFormat.Json)]
        public Result JsonRename(String path, String name)
        {
            // JSON form of Rename; all behaviour, including the x-glad-newname override, comes
            // from Rename.
            return Rename(path, name);
        }

        //rename/{*path}

        [WebInvoke(Method = "PUT", UriTemplate = "rename/{*path}?name={name}",
            BodyStyle = WebMessageBodyStyle.Wrapped,  
            ResponseFormat = WebMessageFormat.Xml)]
        public Result Rename(String path, String name)
        {

            // Renames by copying to the new name, listing again to confirm the copy exists, and
            // only then deleting the source. A folder can be renamed only while it is empty,
            // because only its marker object is copied.
            Result res = new Result();

            // When present, the URL-decoded x-glad-newname header overrides the name query value.
            string tmpName = System.Web.HttpContext.Current.Request.Headers["x-glad-newname"];

            if (!string.IsNullOrEmpty(tmpName))
                name = HttpUtility.UrlDecode(tmpName);


            path = GetRequestObjectPath(path);
            user.StorageInfo info = this.GetInfoFromHeader();
            if (info == null)
            {

                res.Success = false;
                res.Reason = FAILED_REASON.InvalidCredentials.ToString("f");

                return res;
            }

            path = GetRealPath(path, info);


            string DesPath = path;

            try
            {
                // For "f1/Docs/a.txt" and name "b.txt", the last slash is at index 7, so newPath
                // becomes "f1/Docs/b.txt" and DesPath becomes "a.txt". With no slash, or one only
                // at index 0, newPath is the name alone and DesPath keeps the whole path.
                int lastslashindex = path.LastIndexOf('/');


                string newPath = name;

                if (lastslashindex > 0) //Not root
                {
                    newPath = path.Substring(0, lastslashindex + 1) + name;
                    DesPath = path.Substring(lastslashindex + 1);
                }




                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(info);



                bool IsFolder = false;

                //Try check the dir
                Dictionary<GetListParameters, string> ParameterSet = new Dictionary<GetListParameters, string>();
                ParameterSet[GetListParameters.Delimiter] = "/";
                // Lists with the source path itself as prefix. If a folder entry whose Key equals
                // DesPath appears, the source is a folder; otherwise it is treated as a file.
                ParameterSet[GetListParameters.Prefix] = path;
                OpenStackDirResult dirlist = conn.GetContainerItemListXml(info.bucket, ParameterSet);
                foreach (FileNode node in dirlist.files)
                {
                    if (node.IsFolder && DesPath == node.Key)
                    {

                        IsFolder = true;
                        break;
                    }
                }

                // For a folder, any entry under "<path>/" blocks the rename, whether it is a file
                // or a subfolder, since only the marker object would be moved.
                if (IsFolder)
                {
                    string fullpath = path;
                    if (!fullpath.EndsWith("/"))
                        fullpath = fullpath + "/";

                    ParameterSet[GetListParameters.Prefix] = fullpath;
                    ParameterSet[GetListParameters.Delimiter] = "/";
                    dirlist = conn.GetContainerItemListXml(info.bucket, ParameterSet);

                    bool haveSubDir = false;
                    if (dirlist.files != null && dirlist.files.Count > 0)
                    {
                        haveSubDir = true;
                    }

                    if (haveSubDir)
                    {
                        res.Success = false;
                        res.Reason = FAILED_REASON.DirHaveSubDirs.ToString("f");
                        return res;
                    }
                }



                //Check if new file exist

                ParameterSet[GetListParameters.Delimiter] = "/";

                // The destination check uses "<newPath>/" for a folder and newPath itself for a
                // file. Because a file's prefix also matches longer names, an existing "b.txt.bak"
                // counts as a clash when renaming to "b.txt".
                if (IsFolder)
                {
                    string newCheck = newPath;
                    if (!newCheck.EndsWith("/"))
                    {
                        newCheck = newCheck + "/";
                        ParameterSet[GetListParameters.Prefix] = newCheck;
                    }

                }
                else
                    ParameterSet[GetListParameters.Prefix] = newPath;

                dirlist = conn.GetContainerItemListXml(info.bucket, ParameterSet);

                if (dirlist.files != null && dirlist.files.Count > 0)
                {
                    res.Success = false;
                    res.Reason = FAILED_REASON.RenameNameAlreadyExist.ToString("f");
                    return res;
                }

                if (IsFolder &&  dirlist != null)
                {
                    // For a folder, containSelf on the destination listing also counts as the name
                    // already being in use.
                    if (dirlist.containSelf)
                    {
                        res.Success = false;
                        res.Reason = FAILED_REASON.RenameNameAlreadyExist.ToString("f");
                        return res;
                    }
                }

                // A folder copy moves only its marker object at "<path>/".
                if (IsFolder)
                    conn.CopyStorageItem(info.bucket, path + "/", newPath + "/");
                else
                    conn.CopyStorageItem(info.bucket, path, newPath);


                // The destination prefix is listed again after the copy. The source is deleted
                // only if this listing shows the copy, so a failed copy leaves the source in
                // place.
                dirlist = conn.GetContainerItemListXml(info.bucket, ParameterSet);

                if (IsFolder)
                {
                    if (dirlist.containSelf)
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
                    if (dirlist.files == null || dirlist.files.Count == 0)
                    {
                        res.Success = false;
                        res.Reason = "rename copy failed";
                        return res;
                    }
                }

                if (IsFolder)
                    conn.DeleteStorageItem(info.bucket, path + "/");
                else
                    conn.DeleteStorageItem(info.bucket, path);

                res.Success = true;

            }
            catch (Exception ex)
            {
                res.Reason = ex.Message;
            }

            return res;
        }

        //CreateDownloadSession

        ///jsonsession
        [WebGet(UriTemplate = "session/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Xml)]
        public DownloadResult CreateDownloadSession(string path)
        {
            // XML form of the download session; all behaviour comes from
            // CreateDownloadSessionCommon.
            return CreateDownloadSessionCommon(path);
        }


        [WebGet(UriTemplate = "jsonsession/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare,
            ResponseFormat = WebMessageFormat.Json)]
        public DownloadResult JsonCreateDownloadSession(string path)
        {
            return CreateDownloadSessionCommon(path);
        }



        /// <summary>
        /// Shared by the XML and JSON session routes. A request whose x-glad-useragent header is
        /// html4browser is refused. Otherwise the result is whatever GetStorageItemNoSubmit returns
        /// for the mapped path. An exception becomes BadRequest, with the message in both
        /// StatusDescription and Reason.
        /// </summary>
        private DownloadResult CreateDownloadSessionCommon(string path)
        {
            string UA = WebOperationContext.Current.IncomingRequest.Headers["x-glad-useragent"];

            DownloadResult DownRes = new DownloadResult();

            if (UA != null && UA == "html4browser")
            {
                DownRes.Success = false;
                DownRes.Reason = FAILED_REASON.FeatureNotImplementedForBrowser.ToString("f");
                return DownRes;
            }

            path = GetRequestObjectPath(path);

            //Self processing since Response is raw Xml
            if (path != null && path.StartsWith("/"))
                path = path.Substring(1);

            
            user.StorageInfo info = this.GetInfoFromHeader();

            // Missing credentials give Forbidden in StatusCode with no Reason.
            if (info == null)
            {                
                DownRes.Success = false;
                DownRes.StatusCode = HttpStatusCode.Forbidden;
                return DownRes;
            }

            
            try
            {
                Connection conn = GetOpenStackConnection(info);
                DownRes = conn.GetStorageItemNoSubmit(info.bucket, GetRealPath(path,info));
            }
            catch (Exception ex)
            {
                DownRes.StatusCode = System.Net.HttpStatusCode.BadRequest;
                DownRes.StatusDescription = ex.Message;

                DownRes.Success = false;
                DownRes.Reason = ex.Message;
            }

            return DownRes;
        }







        [WebGet(UriTemplate = "file/{*path}",
            BodyStyle = WebMessageBodyStyle.Bare,  
            ResponseFormat = WebMessageFormat.Xml)]
        public Stream DownloadFile(string path)
        {
            //Should use CreateDownloadSession
            Result res = new Result();

            // Missing credentials set HTTP 401, with the InvalidCredentials name as the status
            // description, and no body is returned.
            user.StorageInfo info = GetInfoFromHeader();

            if (info == null)
            {
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.Unauthorized;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = FAILED_REASON.InvalidCredentials.ToString("f");

                return null;
            }


            try
            {

                TimeSpan ts = new TimeSpan(0, 30, 0);
                DateTime timeout = DateTime.Now.Add(ts);
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;


               
            }
            catch (Exception e)
            {
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;
            }

            return null;
        }


        //VERSION 3
        [WebInvoke(Method ="PUT",UriTemplate = "jsonsession/{*path}?u={useragent}",
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Xml,
             ResponseFormat = WebMessageFormat.Json)]
        public UploadResult JsonCreateUploadSession(string path, string useragent)
        {
            // JSON form of the upload session; all behaviour comes from UploadFile.
            return UploadFile(path, useragent);
        }


            [WebInvoke(Method = "PUT", UriTemplate = "session/{*path}?u={useragent}",
            BodyStyle = WebMessageBodyStyle.Bare,
            RequestFormat = WebMessageFormat.Xml,
            ResponseFormat = WebMessageFormat.Xml)]
        public UploadResult CreateUploadSession(string path,string useragent)
        {
            // XML upload session route; all behaviour comes from UploadFile.
            return UploadFile(path, useragent);
        }


        [WebInvoke(Method = "PUT", UriTemplate = "file/{*path}?u={useragent}",
            BodyStyle = WebMessageBodyStyle.Bare,  
            RequestFormat =  WebMessageFormat.Xml,         
            ResponseFormat =  WebMessageFormat.Xml)]
        public UploadResult UploadFile(string path, string useragent)
        {
            // IsHomeDirectory is set before the checks so that early returns carry it. It is set
            // again after the store call, because UpRes is replaced by the object
            // PutStorageItemNoSubmit returns.
            UploadResult UpRes = new UploadResult();
            UpRes.IsHomeDirectory = true;


            // Unlike the download route, the browser flag here comes from the u query value, not
            // from a header.
            if (useragent != null && useragent == "html4browser")
            {
                UpRes.Success = false;
                UpRes.Reason = FAILED_REASON.FeatureNotImplementedForBrowser.ToString("f");

                return UpRes;
            }

            path = GetRequestObjectPath(path);


            user.StorageInfo info = this.GetInfoFromHeader();

            if (info == null)
            {
                // Here missing credentials are reported only as the text "Forbidden" in Status;
                // the HTTP status code is not changed.
                UpRes.Status = System.Net.HttpStatusCode.Forbidden.ToString();
                return UpRes;
            }

            try
            {
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

                Connection conn = GetOpenStackConnection(info);
                UpRes = conn.PutStorageItemNoSubmit(info.bucket, GetRealPath(path, info));

                UpRes.IsHomeDirectory = true;

                // Success is marked with Status "continue" and NextStep "buildrequest". On
                // failure, Status is "fail" and NextStep carries the error message instead.
                UpRes.Status = "continue";
                UpRes.Success = true;
                UpRes.NextStep = "buildrequest";

              
            }
            catch (Exception e)
            {
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusDescription = e.Message;

                UpRes.Status = "fail";
                UpRes.NextStep = e.Message;
            }

          

            return UpRes;

        }







        [WebInvoke(Method = "GET", UriTemplate = "fileinfo/{*path}",
           BodyStyle = WebMessageBodyStyle.WrappedResponse,
           ResponseFormat = WebMessageFormat.Xml)]
        public BasicFileInfo GetBasicFileInfo(string path)
        {
            // Missing credentials give InvalidCredentials.
            BasicFileInfo basicfileinfo = new BasicFileInfo();

            path = GetRequestObjectPath(path);
            user.StorageInfo info = this.GetInfoFromHeader();
            if (info == null)
            {

                basicfileinfo.Success = false;
                basicfileinfo.Reason = FAILED_REASON.InvalidCredentials.ToString("f");
                return basicfileinfo;
            }



            try
            {
                basicfileinfo.Success = true;
                basicfileinfo.FileExist = true;
                return basicfileinfo;
            }
            catch (Exception)
            {
                basicfileinfo.Success = true;
                basicfileinfo.FileExist = false;
                return basicfileinfo;
            }

         

        }



        #region User_Service_Signup_CancelService


        [WebGet(UriTemplate = "helloworld2")]
        public string HelloWorld2()
        {
            // Second diagnostic route that echoes the request URL and the caller's address.
            string ip = GetIPAddressString();


            string AddressUsed = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;

            return "Hello World2 @ GHelper " + System.Web.HttpContext.Current.Request.Url + " @  IMelbevexStorage @ " + ip;
        }
        #endregion


        #region User_Service_CreateNewUserHomeDirectory
        /// <summary>
        /// Reads the caller's user token from x-glad-token; SignupService hands it to the user
        /// management library.
        /// </summary>
        private static string GetTokenFromHeader()
        {
            string token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-token"];

            return token;
        }


        /// <summary>
        /// Reads the system token from x-glad-systok. AccessTicket.CheckSystemToken checks it both
        /// in SignupService and for "*" descriptors in GetInfoFromHeader.
        /// </summary>
        private static string GetSysTokenFromHeader()
        {
            string token = WebOperationContext.Current.IncomingRequest.Headers["x-glad-systok"];

            return token;
        }

        [WebInvoke(
           UriTemplate = "signupservice",
           BodyStyle = WebMessageBodyStyle.Wrapped,
           RequestFormat = WebMessageFormat.Xml)]
        public user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint)
        {
            // Prepares storage for a new user. On success it returns, in Context, a
            // VelteZoDescriptor serialized to XML, the same form that GetInfoFromHeader reads from
            // x-glad-storeconfig. Only callers with a valid system token get past the first check.
            Result res = new Result();

            //Check SYSTEM TOKEN FOR HEADER
            string systoken = GetSysTokenFromHeader();

            bool token = AccessTicket.CheckSystemToken(systoken);
            if (!token)
            {
                res.Success = false;
                res.Reason = FAILED_REASON.InvalidPassword.ToString();

                return res;


            }



            string USERToken = GetTokenFromHeader();

            // An empty DomainUser is replaced by "." before it is passed to User_GetMeta.
            if (string.IsNullOrEmpty(DomainUser))
                DomainUser = ".";


            string BaseUrl = System.Web.HttpContext.Current.Request.Url.AbsoluteUri;
            // Cuts the request URL after its last slash, so ".../Service1.svc/signupservice"
            // becomes ".../Service1.svc/". That value is stored as the descriptor's Endpoint.
            int lastDashIndex = BaseUrl.LastIndexOf("/");

            if (lastDashIndex > 0)
            {
                BaseUrl = BaseUrl.Substring(0, lastDashIndex + 1);
            }

            //we are signing for the user
            UserMgmtLib userLib = new UserMgmtLib(WcfEndPoint);

            userLib.x_glad_token = USERToken;

            MetaResult metares = userLib.User_GetMeta(DomainUser, user.Common.HomeStorageServiceString, "service_storage");
            // The user's storage meta must be readable with the caller's token. If it is not, its
            // Reason is returned and nothing is created.
            if (!metares.Success)
            {                
                res.Reason = metares.Reason;
                return res;
            }



            string SignUpDescriptor = metares.Reason;
            
            SignupInfo signinfo = new SignupInfo();
            signinfo.fromXml(Descriptor);

            VelteZoDescriptor usedesc = null;

            // With their own account, the descriptor carries the user's key, secret, bucket,
            // folder and auth URL, and Documents and Pictures are created in that storage. The
            // MkdirInternal results are ignored, so a folder that already exists, or fails to be
            // created, does not stop sign-up.
            if (signinfo.BringOwnAccount)
            {
                usedesc = new VelteZoDescriptor();
                usedesc.AccessKeyId = signinfo.AccessKeyId;
                usedesc.SecretKey = signinfo.SecretKey;
                usedesc.Bucket = signinfo.Bucket;
                usedesc.Folder = signinfo.Folder;
                usedesc.AccessPoint = signinfo.AuthUrl;


                user.StorageInfo si = new StorageInfo();
                si.GSD = usedesc;

                MkdirInternal("Documents", si);
                MkdirInternal("Pictures", si);



            }
            else //shared storage
            {
                 // With shared storage, a new GUID folder is made under the server's account, with
                 // Documents and Pictures inside it. The returned descriptor carries only "*" and
                 // that folder, with no server keys. GetInfoFromHeader restores the keys later,
                 // for callers that present a system token.
                 usedesc = new VelteZoDescriptor();


                 //LetMake Sure we have a random folder for this client
                 string randomFolder = Guid.NewGuid().ToString();

                 string acckey = Utils.GetTallanorSetting("AccessKey");
                 string seckey = Utils.GetTallanorSetting("Secret");
                 string bucket = Utils.GetTallanorSetting("Bucket");

                 

                 VelteZoDescriptor GSD_FOR_OWNER = new VelteZoDescriptor();
                 GSD_FOR_OWNER.AccessKeyId = acckey;
                 GSD_FOR_OWNER.SecretKey = seckey;
                 GSD_FOR_OWNER.Bucket = bucket;
                 GSD_FOR_OWNER.AccessPoint = Utils.GetTallanorSetting("OpenStack_AuthUrl");

                 if (string.IsNullOrEmpty(GSD_FOR_OWNER.AccessPoint))
                     GSD_FOR_OWNER.AccessPoint = "RACK_US"; //Internal mean default;

                 user.StorageInfo si = new StorageInfo();
                 si.GSD = GSD_FOR_OWNER;



                 MkdirInternal(randomFolder, si);
                 MkdirInternal(randomFolder + "/" + "Documents", si);
                 MkdirInternal(randomFolder + "/" + "Pictures", si);


                 usedesc.AccessKeyId = "*";
                 usedesc.SecretKey = null;
                 usedesc.Bucket = null;
                 usedesc.Folder = randomFolder;


                

            }

            //We are using an information that we have been pass
            usedesc.ServiceType = (int)STORAGESERVICETYPE.OpenStack;
            // Endpoint is the trimmed base URL computed above.
            usedesc.Endpoint = BaseUrl;

            //If one was not provided we add the default
            if (signinfo.ServiceGuid == Guid.Empty)
                  signinfo.ServiceGuid = user.Common.OpenStackPlugin;

            // A ServiceGuid left as Guid.Empty falls back to the OpenStack plugin GUID before it
            // is written.
            usedesc.Guid = signinfo.ServiceGuid.ToString();


            string next = usedesc.toXml();

            res.Context = next;
            res.Success = true;
            return res;

        }



        [WebInvoke(
            UriTemplate = "cancelservice", BodyStyle = WebMessageBodyStyle.Wrapped,  RequestFormat = WebMessageFormat.Xml)]
        public Result CancelService(string Token, string DomainUser, string License)
        {
            // Only logs the request; it returns a new Result without setting any of its fields.
            Result res = new Result();


            Utils.log("Cancel Service Request");


            return res;

        }
        #endregion

    }
}
