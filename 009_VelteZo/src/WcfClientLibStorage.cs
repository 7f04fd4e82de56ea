using System.Net;
using System.Web;

using user;

namespace VelteZo
{
    /// <summary>
    /// Client of a storage service (IStorageService): the calls go to the descriptor's endpoint,
    /// with the descriptor itself in x-glad-storeconfig.
    /// </summary>
    public class WcfClientLibStorage : WcfClientLibBase
    {
        string _StoreConfig = null;
        string _KeyMarker = null;
        int _MaxKeys = 0;

        public WcfClientLibStorage(string Token, string StoreConfigXml)
        {
            x_glad_token = Token;
            _StoreConfig = StoreConfigXml;
            if (StoreConfigXml != null)
            {
                VelteZoDescriptor gsd = new VelteZoDescriptor();
                gsd.fromXml(StoreConfigXml);
                WcfEndPoint = gsd.Endpoint;
            }
        }

        protected override void AddHeaders(WebRequest webRequest)
        {
            base.AddHeaders(webRequest);
            if (_StoreConfig != null) webRequest.Headers["x-glad-storeconfig"] = _StoreConfig;
            if (_KeyMarker != null) webRequest.Headers["key-marker"] = HttpUtility.UrlEncode(_KeyMarker);
            if (_MaxKeys > 0) webRequest.Headers["max-keys"] = _MaxKeys.ToString();
        }

        /// <summary>
        /// One page of a folder listing, from Marker on; MaxKeys 0 leaves the page size to the
        /// service.
        /// </summary>
        public DirResult Storage_Dir(string Path, string Marker, int MaxKeys, bool FolderOnly)
        {
            _KeyMarker = Marker;
            _MaxKeys = MaxKeys;
            object o = HttpGet(UserEndPoint + "dir/" + Path + "?f=" + FolderOnly.ToString().ToLower(), typeof(DirResult), "DirResult");
            _KeyMarker = null;
            _MaxKeys = 0;
            return o as DirResult ?? new DirResult { Success = false, Reason = o as string };
        }

        public Result Storage_MkDir(string Path)
        {
            WebRequest webRequest = WebRequest.Create(UserEndPoint + "dir/" + Path);
            webRequest.Method = "PUT";
            webRequest.ContentLength = 0;
            AddHeaders(webRequest);
            object o = GetObjectFromResponse(typeof(Result), "MkDirResult", webRequest);
            return o as Result ?? new Result { Success = false, Reason = o as string };
        }

        // Members the /storage upload handlers (008) call on the namespace service (UserEndPoint).

        public WcfClientLibStorage()
        {
        }

        /// <summary>
        /// The upload step for Path: where and how to send the file (session template of
        /// IStorageService).
        /// </summary>
        public UploadResult Storage_CreateUploadSession(string Path, string UserAgent)
        {
            WebRequest webRequest = WebRequest.Create(UserEndPoint + "session/" + Path + "?u=" + HttpUtility.UrlEncode(UserAgent));
            webRequest.Method = "PUT";
            webRequest.ContentLength = 0;
            AddHeaders(webRequest);
            // The reply is the bare result, in the data contract's own (empty) namespace.
            try
            {
                using (WebResponse resp = webRequest.GetResponse())
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(resp.GetResponseStream()))
                    return (UploadResult)new System.Runtime.Serialization.DataContractSerializer(typeof(UploadResult)).ReadObject(reader);
            }
            catch (WebException we)
            {
                return new UploadResult { Success = false, Reason = we.Message };
            }
        }

        public QuotaResult ReportChange(bool AddOrDelete, string path, long OldSize, long NewSize)
        {
            object o = HttpPost(UserEndPoint + "reportchange", WrappedBody("ReportChange", "AddOrDelete", AddOrDelete ? "true" : "false",
                "path", path, "OldSize", OldSize.ToString(), "NewSize", NewSize.ToString()), typeof(QuotaResult), "ReportChangeResult");
            return o as QuotaResult ?? new QuotaResult { Success = false, Reason = o as string };
        }

        public Result FireChangeNotification(string OpType, string Target, string Desc)
        {
            object o = HttpPost(UserEndPoint + "firechangenotification", WrappedBody("FireChangeNotification", "OpType", OpType,
                "Target", Target, "Desc", Desc), typeof(Result), "FireChangeNotificationResult");
            return o as Result ?? new Result { Success = false, Reason = o as string };
        }

        /// <summary>
        /// A wrapped WCF request body: the operation element holding one element per name and value.
        /// </summary>
        static string WrappedBody(string Operation, params string[] NamesAndValues)
        {
            string body = "<" + Operation + " xmlns=\"" + defaultns + "\">";
            for (int i = 0; i < NamesAndValues.Length; i += 2)
                body += "<" + NamesAndValues[i] + ">" + System.Security.SecurityElement.Escape(NamesAndValues[i + 1] ?? "") + "</" + NamesAndValues[i] + ">";
            return body + "</" + Operation + ">";
        }
    }
}
