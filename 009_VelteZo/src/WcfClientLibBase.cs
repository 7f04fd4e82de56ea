using System;
using System.IO;
using System.Net;
using System.Text;
using System.Diagnostics;
using System.Xml;
using System.Runtime.Serialization;
using System.Web;

using user;

namespace VelteZo
{
    /// <summary>
    /// Base of the REST clients: the service endpoint, the x-glad-* request headers and the HTTP
    /// helpers that post XML bodies and read the DataContract result named by its tag.
    /// </summary>
    public class WcfClientLibBase
    {
        public const string defaultns = "http://tempuri.org/";

        public string WcfEndPoint { get; set; }

        string _UserEndPoint = null;
        /// <summary>
        /// The service the calls go to: WcfEndPoint unless a caller points it elsewhere.
        /// </summary>
        public string UserEndPoint
        {
            get { return _UserEndPoint ?? WcfEndPoint; }
            set { _UserEndPoint = value; }
        }

        /// <summary>
        /// The quota service answers under quota.svc/ of its application root.
        /// </summary>
        public string QuotaEndPoint { get { return WcfEndPoint + "quota.svc/"; } }

        public string AppEndpoint { get { return WcfEndPoint; } }

        public string x_glad_token { get; set; }
        public string x_glad_sys_token { get; set; }
        public string x_glad_altpath { get; set; }
        public string x_glad_size { get; set; }
        public string x_glad_original_size { get; set; }
        public string x_glad_origin { get; set; }
        public string x_glad_filter { get; set; }
        public string x_glad_ahostid { get; set; }
        public string x_glad_homeconfig { get; set; }

        /// <summary>
        /// Sends each header that is set; the alternate path is URL-encoded, as the services
        /// decode it.
        /// </summary>
        protected virtual void AddHeaders( WebRequest webRequest )
        {
            if( x_glad_token != null ) webRequest.Headers[ "x-glad-token" ] = x_glad_token;
            if( x_glad_sys_token != null ) webRequest.Headers[ "x-glad-systok" ] = x_glad_sys_token;
            if( x_glad_altpath != null ) webRequest.Headers[ "x-glad-altpath" ] = HttpUtility.UrlEncode( x_glad_altpath );
            if( x_glad_size != null ) webRequest.Headers[ "x-glad-size" ] = x_glad_size;
            if( x_glad_original_size != null ) webRequest.Headers[ "x-glad-original-size" ] = x_glad_original_size;
            if( x_glad_origin != null ) webRequest.Headers[ "x-glad-origin" ] = x_glad_origin;
            if( x_glad_filter != null ) webRequest.Headers[ "x-glad-filter" ] = x_glad_filter;
            if( x_glad_ahostid != null ) webRequest.Headers[ "x-glad-ahostid" ] = x_glad_ahostid;
            if( x_glad_homeconfig != null ) webRequest.Headers[ "x-glad-homeconfig" ] = x_glad_homeconfig;
        }

        /// <summary>
        /// The response body is returned as a string and also written to Trace. A WebException,
        /// including an HTTP error status, gives null.
        /// </summary>
        public string HttpGetString( string uri )
        {
            // create the request
            WebRequest webRequest = WebRequest.Create( uri );
            webRequest.ContentType = "application/xml; charset=utf-8";
            webRequest.Method = "GET";

            // add my headers
            AddHeaders( webRequest );
            
            try
            {
                //Get the Response
                WebResponse resp = webRequest.GetResponse();
                if( resp == null ) return null;

                Stream resStream = resp.GetResponseStream();
                if( resStream == null ) return null;

                // read the stream in as a string
                StreamReader sr = new StreamReader( resStream );
                string str = sr.ReadToEnd();
                Trace.WriteLine( str );

                return str;
            }

            catch( WebException we )
            {
                Trace.WriteLine( "failed " + we.Message );
                return null;
            }

        }


        public object HttpGet( string uri, Type ObjectType, string ObjectTag )
        {


            // create the request
            WebRequest webRequest = WebRequest.Create( uri );
            webRequest.ContentType = "application/xml; charset=utf-8";
            webRequest.Method = "GET";

            // add my headers
            AddHeaders( webRequest );

            return GetObjectFromResponse( ObjectType, ObjectTag, webRequest );

        }



        /// <summary>
        /// Only the request body is sent synchronously. The response is handed to RespCallback, so
        /// Success = true means only that the body was written, not that the server accepted it.
        /// </summary>
        public Result HttpAsyncPost( string uri, string body )
        {
            Result ret = new Result();

            // create the request
            HttpWebRequest webRequest = ( HttpWebRequest )HttpWebRequest.Create( uri );
            webRequest.ContentType = "application/xml; charset=utf-8";
            webRequest.Method = "POST";

            // add my headers
            AddHeaders( webRequest );

            byte[] reqBytes = Encoding.UTF8.GetBytes( body );
            
            Stream wrtStm = null;

            try
            {
                webRequest.ContentLength = reqBytes.Length;
                using( wrtStm = webRequest.GetRequestStream() )
                {
                    wrtStm.Write( reqBytes, 0, reqBytes.Length );
                    wrtStm.Flush();

                    IAsyncResult result = webRequest.BeginGetResponse( new AsyncCallback( RespCallback ), webRequest );
                }


            }
            catch( WebException we )
            {
                Trace.WriteLine( "failed : " + we.Message );

                ret.Success = false;
                ret.Reason = we.Message;

                return ret;
            }

            finally
            {
                if( wrtStm != null )
                {
                    wrtStm.Close();
                }
            }

            ret.Success = true;

            return ret;
        }


        /// <summary>
        /// The response is opened only to be disposed. WebExceptions are traced and dropped, and
        /// any other exception propagates on the callback thread.
        /// </summary>
        private static void RespCallback( IAsyncResult asynchronousResult )
        {
            try
            {
                // State of request is asynchronous.
                HttpWebRequest myHttpWebRequest = ( HttpWebRequest )asynchronousResult.AsyncState;
                using( WebResponse resp = myHttpWebRequest.EndGetResponse( asynchronousResult ) )
                {

                }
            }

            // Handle the webExceptions ...
            catch( WebException we )
            {
                Trace.WriteLine( we.Message );
                return;
            }

        }



        /// <summary>
        /// On a send failure this returns the exception message string instead of an ObjectType
        /// instance, so callers must check the returned type.
        /// </summary>
        public object HttpPost( string uri, string body, Type ObjectType, string ObjectTag )
        {
            // create the request
            WebRequest webRequest = WebRequest.Create( uri );
            webRequest.ContentType = "application/xml; charset=utf-8";
            webRequest.Method = "POST";

            // add my headers
            AddHeaders( webRequest );

            byte[] reqBytes = Encoding.UTF8.GetBytes( body );

            //Get the Request stream
            Stream wrtStm = null;

            try
            {
                webRequest.ContentLength = reqBytes.Length;
                wrtStm = webRequest.GetRequestStream();
                wrtStm.Write( reqBytes, 0, reqBytes.Length );
                wrtStm.Flush();

            }
            catch( WebException we )
            {
                Trace.WriteLine( "failed : " + we.Message );
                return we.Message;
            }
            finally
            {
                if( wrtStm != null )
                {
                    wrtStm.Close();
                }
            }

            return GetObjectFromResponse( ObjectType, ObjectTag, webRequest );
        }

        protected static object GetObjectFromResponse( Type ObjectType, string ObjectTag, WebRequest webRequest )
        {

            WebResponse webResponse = null;
            try
            {
                //Get the Response
                using( WebResponse resp = webResponse = webRequest.GetResponse() )
                {
                    if( webResponse == null ) return null;

                    Stream resStream = webResponse.GetResponseStream();
                    if( resStream == null ) return null;

                    using( XmlTextReader reader = new XmlTextReader( resStream ) )
                    {

                        bool found = false;

                        while( reader.Read() )
                        {
                            if( reader.IsStartElement( ObjectTag ) )
                            {
                                found = true;
                                break;
                            }
                        }

                        if( !found ) return null;

                        DataContractSerializer RespSerializer = new DataContractSerializer( ObjectType,
                                                                                            ObjectTag,
                                                                                            defaultns );
                       return RespSerializer.ReadObject( reader );
                    }
                }

            }

            catch( WebException we )
            {
                Trace.WriteLine( "failed " + we.Message );
                // An error answer is released too, or its connection stays taken and later calls wait.
                if( we.Response != null ) we.Response.Close();
                return we.Message;
            }

        }


        /// <summary>
        /// The request body is written first and the response is read afterwards. Either stage
        /// returns null on a WebException.
        /// </summary>
        public string HttpPostString( string uri, string body )
        {
            // create the request
            WebRequest webRequest = WebRequest.Create( uri );


            Trace.WriteLine( "xml body : " + body );
            webRequest.ContentType = "application/xml; charset=utf-8";
            webRequest.Method = "POST";

            // add my headers
            AddHeaders( webRequest );

            byte[] reqBytes = Encoding.UTF8.GetBytes( body );

            //Get the Request stream
            Stream wrtStm = null;

            try
            {
                webRequest.ContentLength = reqBytes.Length;
                wrtStm = webRequest.GetRequestStream();
                wrtStm.Write( reqBytes, 0, reqBytes.Length );
                wrtStm.Flush();

            }
            catch( WebException we )
            {
                Trace.WriteLine( "failed : " + we.Message );
                return null;
            }
            finally
            {
                if( wrtStm != null )
                {
                    wrtStm.Close();
                }
            }
            try
            {
                //Get the Response
                WebResponse resp = webRequest.GetResponse();
                if( resp == null ) return null;

                Stream resStream = resp.GetResponseStream();
                if( resStream == null ) return null;

                // read the stream in as a string
                StreamReader sr = new StreamReader( resStream );
                string str = sr.ReadToEnd();
                Trace.WriteLine( str );

                return str;
            }

            catch( WebException we )
            {
                Trace.WriteLine( "failed " + we.Message );
                return null;
            }
        }
    }
}
