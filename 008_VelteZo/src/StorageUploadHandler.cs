/*
 * Accepts a form upload, opens an upload session through WcfClientLibStorage on the current
 * load-balancer node, and sends the posted file to the URL the session returns. For a
 * storage/filesvr.up URL with a "t=" in it, FileSys uploads the file using the ticket after "t=".
 * Any other URL receives the file through an HttpWebRequest built with the session's method and
 * headers. A successful web upload ends with a 302 redirect; failures end with 400 or 500.
 */
using System;
using System.Web;

using System.Net;
using System.IO;

using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;

using user;

namespace VelteZo
{
    public class StorageUploadHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// The token must come from the y-glad-token cookie. There is no header fallback.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                HttpCookie cookie = context.Request.Cookies["y-glad-token"];
                if (cookie == null || String.IsNullOrEmpty(cookie.Value))
                {
                    context.Response.Write("Please Set Cookie");
                    context.Response.StatusCode = 401;
                    return;
                }

                
                // Output buffering is turned off so anything written to the response is sent as it
                // is written.
                context.Response.BufferOutput = false;
                context.Response.Buffer = false;
                
                // A request with no file gets a text reply with the default status, not an error
                // code.
                if (context.Request.Files.Count <= 0)
                {
                    context.Response.Write("No file uploaded");
                    return;
                }

                HttpPostedFile file = context.Request.Files[0];

                WcfClientLibStorage clientLibStorage = new WcfClientLibStorage();
                clientLibStorage.UserEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
                clientLibStorage.x_glad_token = cookie.Value;

                String strDestPath = context.Request.Form["key"];
                // The destination comes from the form field "key". A failed session ends with 400.
                UploadResult resultUploadResult = clientLibStorage.Storage_CreateUploadSession(strDestPath, "namespace");
                if (resultUploadResult.Success == false)
                {
                    context.Response.StatusCode = 400;
                    return;
                }

                //Native upload
                if (resultUploadResult.Url != null && -1 != resultUploadResult.Url.IndexOf("storage/filesvr.up"))
                {
                    // The ticket is everything after the first "t=". Without a ticket, the web
                    // route below is used.
                    int indexOfT = resultUploadResult.Url.IndexOf("t=");
                    if (indexOfT != -1)
                    {
                        string sTicket = resultUploadResult.Url.Substring(indexOfT + 2);
                        if (FAILED_REASON.SUCCESS != FileSys.UploadFilebyTicket(sTicket, file.InputStream, file.ContentLength))
                        {
                            context.Response.StatusCode = 500;
                        }
                        return;
                    }
                }

                //Internet upload
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(resultUploadResult.Url);
                // Connections to the storage are closed once they are older than 20 seconds, or
                // after one minute idle.
                req.ServicePoint.ConnectionLeaseTimeout = 20000; //20 seconds
                req.ServicePoint.MaxIdleTime = 60000; //1 minute

                req.Method = resultUploadResult.Method;
                // The content length is set in advance, so the body written must be exactly
                // file.ContentLength bytes.
                req.ContentLength = file.ContentLength;

                // A session may hand out no headers (Meta null).
                foreach (NamedValue item in resultUploadResult.Meta ?? new System.Collections.Generic.List<NamedValue>())
                {
                    // Headers with empty values are skipped. Content-Type is set through
                    // ContentType, because HttpWebRequest rejects it in Headers.Add.
                    if (String.IsNullOrEmpty(item.Value))
                        continue;

                    if (item.Name == "Content-Type")
                        req.ContentType = item.Value;
                    else
                        req.Headers.Add(item.Name, item.Value);

                }

                byte[] buffer = new byte[1024];
                int bytesRead = 0;
                
                using (Stream inputStream = file.InputStream)
                {
                    using (Stream outputStream = req.GetRequestStream())
                    {
                        // Copies the file in 1024-byte pieces until Read returns 0.
                        while ((bytesRead = file.InputStream.Read(buffer, 0, 1024)) > 0)
                        {
                            outputStream.Write(buffer, 0, bytesRead);
                            outputStream.Flush();
                        }
                        outputStream.Close();
                    }
                    file.InputStream.Close();
                }
                // The storage's answer is read (a failed write throws) and released, or its
                // connection stays taken and later uploads wait for it.
                using (req.GetResponse())
                {
                }

                // On success the browser is redirected to a fixed page.
                context.Response.StatusCode = 302;
               
                context.Response.RedirectLocation = "http://www.cloudstore.example/succeed.html";

                return; 

            }
            catch (Exception err)
            {
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = err.Message;

            }
        }
    }
}
