/*
 * Calls a quota service over HTTP GET to look up or delete content identified by an etag and a
 * size, and turns each reply into a user.Result. The constructor picks the endpoint once: an
 * explicit argument wins, then the QuotaEndPoint setting, then a localhost default.
 */
using System.Web;


using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;

using System.ServiceProcess;
using System.Xml.Serialization;
using user;



namespace VelteZo
{
    public class QuotaLib : WcfClientLibBase
    {
        public QuotaLib(string _WcfEndPoint = null)
        {
            if (_WcfEndPoint == null)
            {
                string tempWcfEndPoint = Utils.GetTallanorSetting("QuotaEndPoint");
                if (tempWcfEndPoint == null)
                    WcfEndPoint = "http://localhost:8081/quota/";
                else
                    WcfEndPoint = tempWcfEndPoint;
            }
            else
                WcfEndPoint = _WcfEndPoint;
          
        }

        public user.Result GetFullPathByEtagSize(string etag, long size, string destinationKey)
        {
            // This is set on the base object before the request, and it stays set on this instance
            // after the call returns.
            base.x_glad_altpath = destinationKey;
            // The etag is URL-encoded because it goes into the query string; size is a long and
            // needs no encoding. For example, etag "a b" with size 42 gives
            // fullpath?etag=a+b&size=42.
            string iurl = QuotaEndPoint + "fullpath?etag=" + HttpUtility.UrlEncode(etag) + "&size=" + size;
            user.Result ilogin = new user.Result();
            object outp = this.HttpGet(iurl, ilogin.GetType(), "GetFullPathByEtagSizeResult");
            user.Result res = (outp as user.Result);
            // When the reply isn't a user.Result, a failed Result is returned instead. Its Reason
            // holds the reply if the reply is a string, and is null otherwise.
            if (res == null)
            {
                ilogin.Success = false;
                ilogin.Reason = outp as string;
                return ilogin;
            }
            return res;
        }

        public user.Result DeleteByEtagSize(string etag, long size)
        {
            string iurl = QuotaEndPoint + "delete?etag=" + HttpUtility.UrlEncode(etag) + "&size=" + size;
            user.Result ilogin = new user.Result();
            object outp = this.HttpGet(iurl, ilogin.GetType(), "DeleteByEtagSizeResult");
            user.Result res = (outp as user.Result);
            if (res == null)
            {
                ilogin.Success = false;
                ilogin.Reason = outp as string;
                return ilogin;
            }
            return res;
        }
    }
}
