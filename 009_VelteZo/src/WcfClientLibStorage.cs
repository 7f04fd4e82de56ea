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
    }
}
