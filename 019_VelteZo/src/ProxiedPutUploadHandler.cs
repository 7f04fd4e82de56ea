/*
 * Receives a file body over HTTP and relays it to the storage that the destination path resolves
 * to. The token comes from the y-glad-token cookie, or failing that from the x-glad-token header,
 * and the path from x-glad-altpath; FileSysUserCache builds the outgoing request from them. The
 * body is copied into that request in chunks of up to 16384 bytes. When storage answers 200 or
 * 201, the client gets 200, the upload is reported to the domain, and the signed change-log
 * request, if any, is sent. Sessions that ask for a post to a URL are handed to
 * PutUploadHandler.MultipartPost instead.
 */
using System;
using System.Web;
using System.IO;
using System.Threading;
using System.Web.SessionState;
using System.Timers;
using System.Diagnostics;

using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Security.Cryptography;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices;

namespace VelteZo
{
    public class ProxiedPutUploadHandler : System.Web.IHttpHandler
    {
        const int m_MaxChunkSize = 16384 - 30;

        HttpResponse m_Response = null;
        HttpRequest m_Request = null;

        /// <summary>
        /// False because the handler keeps the current request and response in fields, so each
        /// request needs its own instance.
        /// </summary>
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
                m_Request = context.Request;
                m_Response = context.Response;

                HttpCookie gladsidcookie = context.Request.Cookies["y-glad-token"];
                
                string headerToken = context.Request.Headers["x-glad-token"];

                // The cookie wins. The header token is used only when the cookie is missing or
                // empty, and it is wrapped in a cookie so later code reads one value.
                if (gladsidcookie == null || string.IsNullOrEmpty(gladsidcookie.Value))
                {
                    if (string.IsNullOrEmpty(headerToken))
                    {
                        context.Response.AddHeader("Content-Type", "text/plain");
                        context.Response.Write("Please Set Cookie");
                        context.Response.Status = "401 Unauthorized";
                        context.Response.StatusCode = 401;
                        return;
                    }

                    gladsidcookie = new HttpCookie("y-glad-token");
                    gladsidcookie.Value = headerToken;
                }

                string altpath = context.Request.Headers["x-glad-altpath"];
                if (string.IsNullOrEmpty(altpath))
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "destination path";
                    return;
                }

                Stream stream = context.Request.InputStream;
                // Content-Length drives the copy loop and becomes the outgoing request's
                // ContentLength, so both sides expect the same byte count.
                Int32 dataLen = context.Request.ContentLength;
                int dataWritten = 0;

                WebRequest requestForBilling = null;
                byte[] dataRequestForBilling = null;
                user.UploadResult singleuploadResult = null;
                FileSysObjectDescriptor objDesc = null;

                WebRequest request = FileSysUserCache.CreateStorageUploadRequest(context, gladsidcookie.Value, altpath, dataLen, 
                    out requestForBilling, out dataRequestForBilling, out singleuploadResult, out objDesc);

                // A null request with a successful post-to-URL session means the body goes by
                // multipart post; the using block disposes the input stream afterwards.
                if (request == null)
                {
                    if (singleuploadResult.Success && singleuploadResult.NextStep == user.NEXT_STEP.POST_TO_URL.ToString("f"))
                    {
                        using (Stream clientStream = stream)
                        {
                            if (!PutUploadHandler.MultipartPost(singleuploadResult, stream).Success)
                            {
                                context.Response.StatusCode = 500;
                                return;
                            }
                        }

                        context.Response.StatusCode = 200;
                        return;
                    }

                    // Every other null result, whatever Reason it carries, answers 401 with the
                    // same text as a missing token.
                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Write("Please Set Cookie");
                    context.Response.Status = "401 Unauthorized";
                    context.Response.StatusCode = 401;
                    return;
                }

                int timeoutOrg = request.Timeout;
                // 24 hours in milliseconds (86,400,000), so a slow upload is not cut off by the
                // default timeout.
                request.Timeout = 1000 * 60 * 60 * 24;
                Stream requestStream = request.GetRequestStream();

                WebResponse oResp = null;

                // Example: 40,000 bytes go as chunks of 16384, 16384 and 7232. Each chunk is
                // filled completely before it is written, since Read may return fewer bytes than
                // asked.
                while (dataLen != 0)
                {
                    int toReadCnt = dataLen;
                    int totalReaded = 0;

                    if (toReadCnt > 16384)
                        toReadCnt = 16384;

                    byte[] buf = new byte[toReadCnt];
                    
                    using (MemoryStream ms = new MemoryStream(buf))
                    using (BinaryWriter mywriter = new BinaryWriter(ms))
                    {
                        try
                        {
                            while (totalReaded != toReadCnt)
                            {
                                int readed = stream.Read(buf, totalReaded, toReadCnt - totalReaded);
                                // Zero bytes before the chunk is full means the client sent less
                                // than its Content-Length, so the copy stops with 500.
                                if (readed == 0)
                                {
                                    m_Response.StatusCode = 500;
                                    m_Response.StatusDescription = "Read Failed";
                                    return;
                                }

                                totalReaded += readed;
                            }
                        }
                        catch (Exception)
                        {
                            m_Response.StatusCode = 500;
                            m_Response.StatusDescription = "Read Failed";
                            return;
                        }
                    }

                    dataWritten += toReadCnt;
                    dataLen -= toReadCnt;

                    requestStream.Write(buf, 0, toReadCnt);
                    requestStream.Flush();
                }

                // Closing the request stream ends the body, and GetResponse is called only after
                // that.
                requestStream.Close();
                requestStream = null;

                //response
                using (WebResponse response = oResp = request.GetResponse())
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)oResp;

                    // Storage success (200 or 201) becomes 200. Errors from the notification are
                    // swallowed so they cannot turn a stored file into a failure.
                    if (httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Created)
                    {
                        m_Response.StatusCode = 200;

                        try
                        {
                            if (objDesc != null)
                                FileSysUserCache.FireDomainNotification(objDesc.UserId, user.FileSysOperationType.UPLOAD, objDesc, "");
                        }
                        catch (Exception)
                        {
                        }

                        //Billing Request
                        if (requestForBilling != null)
                        {

                            try
                            {
                                requestStream = requestForBilling.GetRequestStream();
                                requestStream.Write(dataRequestForBilling, 0, dataRequestForBilling.Length);
                                requestStream.Flush();

                                using (WebResponse responseForBilling = requestForBilling.GetResponse())
                                {
                                    HttpWebResponse httpResponseForBilling = (HttpWebResponse)responseForBilling;
                                    Trace.WriteLine("failed : " + httpResponseForBilling.StatusCode);
                                }
                            }
                            catch (WebException)
                            {
                            }
                            finally
                            {
                                if (requestStream != null)
                                {
                                    requestStream.Close();
                                    requestStream = null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Other statuses that reach here answer 500; error statuses from
                        // HttpWebRequest arrive instead as a WebException, which is answered
                        // below.
                        m_Response.StatusCode = 500;
                    }
                }
            }
            catch (WebException x)
            {
                // Failures answer 400, with the exception message as the status description.
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = x.Message;
            }
            catch (Exception x)
            {
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = x.Message;
            }
        }
    }
}
