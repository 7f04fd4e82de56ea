/*
 * Accepts an upload whose request body is the file itself and forwards it to the storage
 * destination chosen by StorageUploadHelper.CreateStorageUploadRequest. The session token comes
 * from the y-glad-token cookie or, failing that, from the x-glad-token header. The destination
 * comes from the URL-decoded x-glad-altpath header. The helper's results pick one of three routes:
 * a key-value multipart post when no request comes back, a FileSys ticket upload for a
 * storage/filesvr.up URL, or streaming the body in sections of up to 16384 bytes into the returned
 * web request. Successful uploads are reported through OnFileUploaded and followed by any metadata
 * body.
 */
using System;
using System.IO;
using System.Net;
using System.Web;

using user;

namespace VelteZo
{
    public class StorageProxiedPutUploadHandler : IHttpHandler
    {
        const int m_MaxChunkSize = 16354;

        private HttpResponse m_Response;
        private HttpRequest m_Request;

        // new implmentation that reads the post content and calls out a synchronous post

        public bool IsReusable
        {
            // False keeps ASP.NET from reusing an instance, so the per-request fields below are
            // not shared between requests.
            get { return false; }
        }

        /// <summary>
        /// Outcomes are written as status codes. Exceptions not handled inside end as 400, with the
        /// exception message as the status description.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                m_Request = context.Request;
                m_Response = context.Response;
                // The cookie takes precedence. The header is used only when the cookie is missing
                // or empty.
                HttpCookie cookie = context.Request.Cookies["y-glad-token"];
                String sessionIdFromHeader = context.Request.Headers["x-glad-token"];

                if (cookie == null || String.IsNullOrEmpty(cookie.Value))
                {
                    if (String.IsNullOrEmpty(sessionIdFromHeader))
                    {
                        context.Response.AddHeader("Content-Type", "text/plain");
                        context.Response.Write("Please Set Cookie");
                        context.Response.Status = "401 Unauthorized";
                        context.Response.StatusCode = 401;
                        return;
                    }

                    // A cookie object is built from the header value so the rest of the method can
                    // read the token from cookie.Value in both cases. It is not added to the
                    // response.
                    cookie = new HttpCookie("y-glad-token");
                    cookie.Value = sessionIdFromHeader;
                }

                String alternatePath = context.Request.Headers["x-glad-altpath"];

                // Without a destination path the request ends with 400 and no body.
                if (String.IsNullOrEmpty(alternatePath))
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "destination path";
                    return;
                }
                // The header value is URL-decoded, so an encoded path arrives in plain form.
                // Example: "a%20b.txt" becomes "a b.txt".
                alternatePath = HttpUtility.UrlDecode(alternatePath);

                //get inputstream
                Stream inputStream = context.Request.InputStream;
                // The declared request length is both the size passed to the helper and the number
                // of bytes the streaming loop reads.
                int contentLength = context.Request.ContentLength;
                long bytesReadTotal = 0;

                WebRequest meta = null;
                byte[] metaCloudData = null;
                UploadResult meta_ur = null;
                // Only the size item is set here. No original size is passed on.
                context.Items["x-glad-size"] = "" + contentLength;

                //generate outputwebrequest
                WebRequest req = StorageUploadHelper.CreateStorageUploadRequest(context, cookie.Value, alternatePath, contentLength, out meta, out metaCloudData, out meta_ur);
                // A null request leaves only a successful key-value upload reported in meta_ur as
                // the way forward. Otherwise the client gets 401.
                if (req == null)
                {
                    if (meta_ur.Success == true && meta_ur.NextStep == NEXT_STEP.KEYVALUE_UPLOAD.ToString("f"))
                    {
                        // The request body stream is disposed once MultipartPost has read it.
                        using (Stream s = inputStream)
                        {
                            if (!StoragePutUploadHandler.MultipartPost(meta_ur, inputStream).Success)
                            {
                                context.Response.StatusCode = 500;
                                return;
                            }
                        }

                        // Reporting is best effort: a failure is swallowed, and the client still
                        // gets 200.
                        try
                        {
                            StorageUploadHelper.OnFileUploaded(context, cookie.Value, alternatePath, meta_ur.ReportSizeChange, meta_ur.NeedsReport);
                        }
                        catch (Exception)
                        {
                        }
                        context.Response.StatusCode = 200;
                        return;
                    }

                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Write("Please Set Cookie");
                    context.Response.Status = "401 Unauthorized";
                    context.Response.StatusCode = 401;
                    return;
                }

                //Failed node still possible from the meta operation
                if (meta_ur.Url != null && -1 != meta_ur.Url.IndexOf("storage/filesvr.up"))
                {
                    // Everything after the first "t=" in the session URL is the ticket. Example:
                    // "…filesvr.up?t=abc" gives "abc".
                    int indexOfT = meta_ur.Url.IndexOf("t=");
                    if (indexOfT != -1)
                    {
                        string sTicket = meta_ur.Url.Substring(indexOfT + 2);
                        // The body goes to FileSys with the declared length. Any result other than
                        // SUCCESS is answered with 500, and nothing is reported.
                        if (FAILED_REASON.SUCCESS != FileSys.UploadFilebyTicket(sTicket, inputStream, contentLength))
                        {
                            context.Response.StatusCode = 500;
                        }
                        else
                        {
                            try
                            {
                                StorageUploadHelper.OnFileUploaded(context, cookie.Value, alternatePath, meta_ur.ReportSizeChange, meta_ur.NeedsReport);
                            }
                            catch (Exception)
                            {
                            }

                            // The metadata body uses the ticket from the metadata request's URI.
                            // Its outcome is not checked.
                            if (meta != null && metaCloudData != null)
                            {
                                indexOfT = meta.RequestUri.AbsoluteUri.IndexOf("t=");
                                if (indexOfT != -1)
                                {
                                    string sTicket2 = meta.RequestUri.AbsoluteUri.Substring(indexOfT + 2);
                                    FileSys.UploadFilebyTicket(sTicket2, metaCloudData);
                                }
                            }
                        }
                        // Reached only when a ticket was found. A filesvr.up URL without "t="
                        // falls through to the streaming route.
                        return;
                    }
                }

                int origRequestTimeout = req.Timeout;
                // Timeout is in milliseconds: 24 × 1000 × 3600 = 86,400,000 ms, which is 24 hours.
                req.Timeout = 24 * 1000 * 3600;

                Stream requestStream = req.GetRequestStream();
                WebResponse response = null;
                // Sends the body in sections of at most 16384 bytes until contentLength reaches 0.
                // Example: 20000 bytes go as 16384 and then 3616.
                while (contentLength != 0)
                {
                    int bytesToRead = contentLength;
                    int bytesRead_ = 0;

                    if (bytesToRead > 16384)
                        bytesToRead = 16384;

                    byte[] sectionData = new byte[bytesToRead];
                    using (MemoryStream msSectionData = new MemoryStream(sectionData))
                    {
                        using (BinaryWriter binaryWriter = new BinaryWriter(msSectionData))
                        {
                            try
                            {
                                // Read may return fewer bytes than asked for, so it repeats until
                                // the section is full. A return of 0 means the body ended early,
                                // and the request ends with 500.
                                while (bytesRead_ != bytesToRead)
                                {
                                    int bytesRead = inputStream.Read(sectionData, bytesRead_, bytesToRead - bytesRead_);

                                    if (bytesRead == 0)
                                    {
                                        m_Response.StatusCode = 500;
                                        m_Response.StatusDescription = "Read Failed";
                                        return;
                                    }

                                    bytesRead_ += bytesRead;
                                }
                            }
                            catch (Exception)
                            {
                                m_Response.StatusCode = 500;
                                m_Response.StatusDescription = "Read Failed";
                                return;
                            }

                            bytesReadTotal += bytesToRead;
                            contentLength -= bytesToRead;

                            // Each section is written and flushed before the next is read, so only
                            // one section is held in memory.
                            requestStream.Write(sectionData, 0, bytesToRead);
                            requestStream.Flush();
                        }
                    }
                }

                // Closing the request stream ends the body before the response is requested.
                requestStream.Close();
                requestStream = null;

                // GetResponse throws WebException on error statuses, and the outer WebException
                // catch turns that into 400.
                using( response = req.GetResponse())
                {

                HttpWebResponse httpResponse = (HttpWebResponse)response;
                if (httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Created)
                {
                    // The client gets 200 even when the storage answered 201, and no body is
                    // written.
                    m_Response.StatusCode = 200;

                    try //It might not be able to report back the changes
                    {
                        StorageUploadHelper.OnFileUploaded(context, cookie.Value, alternatePath, meta_ur.ReportSizeChange, meta_ur.NeedsReport);
                    }
                    catch (Exception)
                    {
                    }

                    // The metadata body is sent after the file. A failure there is swallowed so
                    // the upload still counts as done.
                    if (meta != null)
                    {
                        try
                        {
                           
                            using (requestStream = meta.GetRequestStream())
                            {
                                requestStream.Write(metaCloudData, 0, metaCloudData.Length);
                                requestStream.Flush();
                                
                                using( WebResponse r2 = meta.GetResponse())
                                {
                                     HttpWebResponse metaResponse = (HttpWebResponse)r2;
                                    System.Diagnostics.Trace.WriteLine("failed : " + metaResponse.StatusCode);
                                }
                            }
                        }
                        catch (WebException we)
                        {
                            // An error answer is released, or its connection to the storage stays taken.
                            if (we.Response != null) we.Response.Close();
                        }
                        finally
                        {
                            if (requestStream != null)
                            {
                                requestStream.Close();
                            }
                        }
                        
                    }
                }
                else
                {
                    // Statuses that do not throw but are neither 200 nor 201 give 500.
                    m_Response.StatusCode = 500;
                }

                }

            }
            catch (WebException webException)
            {
                // Errors from the storage requests end here as 400, with the exception message as
                // the status description.
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = webException.Message;

            }
            catch (Exception err)
            {
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = err.Message;

            }

        }

    }
}
