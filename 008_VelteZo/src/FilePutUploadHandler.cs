/*
 * Handles an upload request that carries a token in parameter "t" and sends the whole request
 * body, with its declared length, to user.FileSys.UploadFilebyTicket. A missing token gets 400
 * with a plain-text message. A failed upload result gets a bare 500. An exception gets 500 with
 * its message. EnsureDirExist is a static helper that creates a directory together with any
 * missing parents.
 */
using System;
using System.Web;
using System.IO;
using System.Diagnostics;


using System.ServiceModel;


using user;


namespace VelteZo
{
    public class FilePutUploadHandler : IHttpHandler
    {
        private const int m_MaxChunkSize = 16354;

        private HttpResponse m_Response = null;
        private HttpRequest m_Request = null;

        #region IHttpHandler Members

        /// <summary>
        /// False, so a new handler is built per request; m_Request and m_Response are per-request
        /// instance fields.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public static  bool EnsureDirExist(string dir)
        {

            DirectoryInfo di = new DirectoryInfo(dir);
            if (di != null)
            {
                if (di.Exists)
                    return true;

                // Only backslash is treated as a separator, so "C:\a\b" recurses to "C:\a" and
                // then "C:", and each level is created on the way back up.
                int index = dir.LastIndexOf('\\');
                if (index != -1)
                {
                    string parent = dir.Substring(0, index);

                    //Recursive
                    EnsureDirExist(parent);
                }

                di.Create();
            }

            // Returns true on every path that does not throw.
            return true;
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                m_Request = context.Request;
                m_Response = context.Response;

                // Params searches the query string, form, cookies and server variables, so the
                // token may arrive in any of them.
                string tokenParam = context.Request.Params["t"];

                if (string.IsNullOrEmpty(tokenParam))
                {
                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Write("Bad Request. Parameter Missing.");
                    context.Response.StatusCode = 400;
                    return;
                }


                Stream inputStream = context.Request.InputStream;
                // The declared Content-Length, not a count of bytes read, is passed on as the
                // upload size.
                long bytesRead = context.Request.ContentLength;      

                if (user.FAILED_REASON.SUCCESS != user.FileSys.UploadFilebyTicket(tokenParam, inputStream, bytesRead))
                    context.Response.StatusCode = 500;// Internal error
            }
            catch (Exception ex)
            {
                // Setting the status after headers have been flushed throws, so failures while
                // reporting the error are swallowed.
                try
                {
                    context.Response.StatusCode = 500;// Internal error
                    context.Response.Write("Internal error:" + ex.Message);

                    Trace.WriteLine(" - exception:" + ex.Message);
                }
                catch (Exception)
                {
                }


            }
        }
        #endregion
    }
}
