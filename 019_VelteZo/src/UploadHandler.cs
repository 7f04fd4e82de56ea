/*
 * Relays the first posted file to storage for a caller identified by the y-glad-token cookie. The
 * storage service address comes from the request URL: everything from 'upload.up' onward is
 * replaced with 'n.svc/'. An upload session is opened for the form field 'key', and the file is
 * copied to the session URL with the session's method and headers. Success ends in a 302 redirect,
 * and any exception becomes 400.
 */
using System;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using user;

namespace VelteZo
{
    public class UploadHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                HttpCookie aCookie = context.Request.Cookies["y-glad-token"];
                if (aCookie == null || string.IsNullOrEmpty(aCookie.Value))
                {
                    context.Response.Write("Please Set Cookie");
                    context.Response.StatusCode = 401;
                    return;
                }
                // A request with no file gets only a text reply, with the status left at its
                // default.
                if (context.Request.Files.Count <= 0)
                {
                    context.Response.Write("No file uploaded");
                    return;
                }
                HttpPostedFile uploadFile = context.Request.Files[0];
                string url = context.Request.Url.AbsoluteUri;
                // A URL ending '…/app/upload.up' gives the service address '…/app/n.svc/'. Because
                // the check is > 0, a URL without 'upload.up', or with it at index 0, is rejected
                // with 400.
                int adirP = url.IndexOf("upload.up");
                string rUrl = url;
                if (adirP > 0)
                {
                    rUrl = url.Substring(0, adirP) + "n.svc/";
                }
                else
                {
                    context.Response.StatusCode = 400;
                    return;
                }

                WcfClientLibStorage client = new WcfClientLibStorage();
                client.UserEndPoint = rUrl;
                client.x_glad_token = aCookie.Value;
                string target = context.Request.Form["key"];
                UploadResult ur = client.Storage_CreateUploadSession(target, "namespace");
                if (ur.Success == false)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                HttpWebRequest webRequest
                    = ((HttpWebRequest)WebRequest.Create(ur.Url));
                webRequest.ServicePoint.ConnectionLeaseTimeout = 20000;
                webRequest.ServicePoint.MaxIdleTime = 60000;

                webRequest.Method = ur.Method;
                webRequest.ContentLength = uploadFile.ContentLength;
                // A session may hand out no headers (Meta null).
                foreach (NamedValue nv in ur.Meta ?? new System.Collections.Generic.List<NamedValue>())
                {
                    // Content-Type must go through the ContentType property, since HttpWebRequest
                    // refuses it in Headers; the name match here is case-sensitive.
                    if (string.IsNullOrEmpty(nv.Value))
                        continue;
                    if (nv.Name == "Content-Type")
                    {
                        webRequest.ContentType = nv.Value;
                        continue;
                    }
                    webRequest.Headers.Add(nv.Name, nv.Value);
                }

                byte[] buffer = new byte[1024];
                int bytesRead = 0;
                using (Stream reqStream = uploadFile.InputStream)
                {
                    using (Stream postStream = webRequest.GetRequestStream())
                    {
                        // Copies in 1024-byte blocks until Read returns 0; ContentLength was set
                        // to the file's length, so the bytes written must add up to exactly that.
                        while ((bytesRead = uploadFile.InputStream.Read(buffer, 0, 1024)) > 0)
                        {
                            postStream.Write(buffer, 0, bytesRead);
                            postStream.Flush();
                        }
                        postStream.Close();
                    }
                    uploadFile.InputStream.Close();
                }
                // The storage's answer is read (a failed write throws) and released, or its
                // connection stays taken and later uploads wait for it.
                using (webRequest.GetResponse())
                {
                }
                context.Response.StatusCode = 302;
                context.Response.RedirectLocation = "http://www.cloudstore.example/succeed.html";
            }
            catch (Exception e)
            {
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = e.Message;
            }
        }
    }
}
