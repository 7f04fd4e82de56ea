/*
 * Accepts a multipart form upload of one file, checks its form fields and forwards the file's
 * bytes to a storage destination chosen by StorageUploadHelper.CreateStorageUploadRequest. Form
 * values are copied into context.Items before that call so the helper can read them. The helper's
 * results pick one of three routes: a key-value multipart post when no request comes back, a
 * FileSys ticket upload when the session URL names storage/filesvr.up, or streaming the file in
 * sections of up to 16384 bytes into the returned web request. After a successful upload the
 * change is reported through OnFileUploaded and any metadata body is sent. Errors become HTTP
 * status codes on the response.
 */
using System;
using System.IO;
using System.Net;
using System.Web;

using user;

namespace VelteZo
{
    public class StorageProxiedPostUploadHandler : IHttpHandler
    {
        const int m_MaxChunkSize = 16354;

        /// <summary>
        /// Set at the start of ProcessRequest to the same object as context.Response, so both names
        /// are used for the same response below.
        /// </summary>
        private HttpResponse m_Response;
        private HttpRequest m_Request;

        // new implmentation that reads the post content and calls out a synchronous post

        public bool IsReusable
        {
            // False tells ASP.NET not to reuse this instance for another request, so the
            // per-request fields are not shared between requests.
            get { return false; }
        }

        /// <summary>
        /// Checks the form, builds the destination path, gets the upload route from the helper and
        /// writes the outcome as a status code. Any exception not handled inside ends as 400, with
        /// the exception message as the status description.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // Set from the basic_upload form field. When true, the destination path and the size
            // items are built differently.
            bool basic_upload = false;
            try
            {
                m_Request = context.Request;
                m_Response = context.Response;

                // get http headers
                if (context.Request.Files.Count <= 0)
                {
                    // Without a posted file there is nothing to forward, so the request is
                    // rejected before the token or path is checked.
                    context.Response.Write("No file uploaded");
                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Status = "400 Bad Request";
                    context.Response.StatusCode = 400;
                    return;
                }

                // The session token comes from the form field x_glad_token. A missing or empty
                // value ends the request with 401.
                String sessionId = context.Request.Form["x_glad_token"];
                if (String.IsNullOrEmpty(sessionId))
                {
                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Write("Please Set Cookie");
                    context.Response.Status = "401 Unauthorized";
                    context.Response.StatusCode = 401;
                    return;
                }

                // Form values are handed on in the context's items under the header names
                // StorageUploadHelper reads (request headers cannot be written here).
                context.Items["x-glad-token"] = sessionId;
                // The comparison ignores case, so "TRUE" or "True" also select the basic upload.
                // Any other non-empty value leaves it false.
                String strBasicUpload = context.Request.Form["basic_upload"];
                if (!String.IsNullOrEmpty(strBasicUpload))
                {
                    basic_upload = 0 == String.Compare(strBasicUpload, "true", true);
                }

                // For a normal upload this is the full destination path. For a basic upload it is
                // an optional folder, and the file name is appended to it.
                String alternatePath = context.Request.Form["x_glad_altpath"];
                if (!basic_upload)
                {
                    // A normal upload without x_glad_altpath has no destination and ends with 400.
                    if (String.IsNullOrEmpty(alternatePath))
                    {
                        context.Response.StatusCode = 400;
                        context.Response.StatusDescription = "destination path";
                        context.Response.Write("Bad Request");
                        return;
                    }
                }
                else
                {
                    // The posted file name may hold a full client path, so everything up to the
                    // last backslash is dropped. Example: C:\docs\a.txt becomes a.txt.
                    String filename = context.Request.Files[0].FileName;
                    int lastIndexOfBackward = filename.LastIndexOf('\\');
                    if (lastIndexOfBackward != -1)
                        filename = filename.Substring(lastIndexOfBackward + 1);

                    // Example: altpath "photos" and file "a.txt" give "photos/a.txt". With no
                    // altpath the result is just "a.txt".
                    if (String.IsNullOrEmpty(alternatePath))
                    {
                        alternatePath = filename;
                    }
                    else
                    {
                        alternatePath += "/";
                        alternatePath += filename;
                    }
                }

                string strSize = context.Request.Form["x_glad_size"];
                string strOriginalSize = context.Request.Form["x_glad_original_size"];

                // The sizes are passed on only when both are present, so the helper never receives
                // one without the other.
                if (!String.IsNullOrEmpty(strSize) && !String.IsNullOrEmpty(strOriginalSize))
                {
                    context.Items["x-glad-size"] = strSize;
                    context.Items["x-glad-original-size"] = strOriginalSize;
                }

                //get inputstream
                HttpPostedFile file = context.Request.Files[0];
                // Whichever upload route is chosen below reads this stream of the posted file.
                Stream inputStream = file.InputStream;

                int contentLength = file.ContentLength;
                int bytesReadTotal = 0;

                // For a basic upload the posted length becomes the size and the original size is
                // set to "0", overwriting any values stored above.
                if (basic_upload)
                {
                    context.Items["x-glad-size"] = "" + contentLength;
                    context.Items["x-glad-original-size"] = "0";
                }

                // CreateStorageUploadRequest fills all three: a second request for metadata, the
                // body for that request, and the result of the upload session.
                WebRequest meta = null;
                byte[] metaCloudData = null;
                UploadResult meta_ur = null;

                //generate outputwebrequest
                WebRequest req = StorageUploadHelper.CreateStorageUploadRequest(context, sessionId, alternatePath, contentLength, out meta, out metaCloudData, out meta_ur);
                            
                // A null request means no direct storage request was built. The only way forward
                // is then a successful key-value upload reported in meta_ur; anything else is
                // refused with 401.
                if (req == null)
                {
                    if (meta_ur.Success == true && meta_ur.NextStep == NEXT_STEP.KEYVALUE_UPLOAD.ToString("f"))
                    {
                        // 26214400 bytes is 25 × 1024 × 1024, the 25MB limit named in the message.
                        // The streaming route below applies the same limit.
                        if (contentLength > 26214400)
                        {
                            m_Response.StatusCode = 500;
                            context.Response.Write("Please use our native client to upload file that is larger than 25MB");
                            return;
                        }

                        // The using block disposes the posted file's stream once MultipartPost has
                        // read it.
                        using (Stream s = inputStream)
                        {
                            if (!StoragePutUploadHandler.MultipartPost(meta_ur, inputStream).Success)
                            {
                                context.Response.StatusCode = 500;
                                return;
                            }
                        }

                        // Reporting is best effort: a failure is swallowed, so the client still
                        // gets 200.
                        try
                        {
                            StorageUploadHelper.OnFileUploaded(context, sessionId, alternatePath, meta_ur.ReportSizeChange, meta_ur.NeedsReport);
                        }
                        catch (Exception)
                        {
                        }

                        context.Response.StatusCode = 200;
                        return;
                    }                

                    context.Response.AddHeader("Content-Type", "text/plain");
                    // When a result exists, its Reason text is sent as the body of the 401.
                    if (meta_ur != null)
                        context.Response.Write(meta_ur.Reason);
                    m_Response.StatusDescription = "Access is denied";
                    context.Response.StatusCode = 401;
                    return;                
                }

                //Failed node still possible from the meta operation
                if (meta_ur.Url != null && -1 != meta_ur.Url.IndexOf("storage/filesvr.up"))
                {
                    // Everything after the first "t=" in the session URL becomes the ticket, and
                    // the file goes through FileSys instead of the web request. Example:
                    // "…storage/filesvr.up?t=abc" gives the ticket "abc".
                    int indexOfT = meta_ur.Url.IndexOf("t=");
                    if (indexOfT != -1)
                    {
                        string sTicket = meta_ur.Url.Substring(indexOfT + 2);
                        // The whole file is uploaded using its posted length. Any result other
                        // than SUCCESS gives 500, and nothing is reported.
                        if (FAILED_REASON.SUCCESS != FileSys.UploadFilebyTicket(sTicket, file.InputStream, file.ContentLength))
                        {
                            context.Response.StatusCode = 500;
                        }
                        else
                        {
                            try
                            {
                                StorageUploadHelper.OnFileUploaded(context, sessionId, alternatePath, meta_ur.ReportSizeChange, meta_ur.NeedsReport);
                            }
                            catch (Exception)
                            {
                            }

                            // The metadata body goes through the same ticket mechanism, using the
                            // ticket in the metadata request's own URI. Its result is not checked.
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
                        // This return is reached only when a ticket was found. A filesvr.up URL
                        // without "t=" falls through to the streaming route.
                        return;
                    }
                }

                // The limit is checked after the ticket route, so ticket uploads are not bound by
                // it.
                if (contentLength > 26214400)
                {
                    m_Response.StatusCode = 500;
                    context.Response.Write("Please use our native client to upload file that is larger than 25MB");
                    return;
                }

                int origRequestTimeout = req.Timeout;
                // WebRequest.Timeout is in milliseconds, so 24 × 1000 × 3600 = 86,400,000 ms gives
                // the transfer and the answer up to 24 hours.
                req.Timeout = 24 * 1000 * 3600;
                
                Stream requestStream = req.GetRequestStream();
                WebResponse response = null;
                // contentLength counts down the bytes still to send, in sections of at most 16384.
                // Example: 40000 bytes go as 16384, 16384 and then 7232.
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
                                // the section is full. A return of 0 means the stream ended before
                                // ContentLength bytes arrived, and the request ends with 500.
                                while (bytesRead_ != bytesToRead)
                                {
                                    int bytesRead = inputStream.Read(sectionData, bytesRead_, bytesToRead - bytesRead_);

                                    if (bytesRead == 0)
                                    {
                                        m_Response.StatusCode = 500;
                                        context.Response.Write("Failed to read file");
                                        m_Response.StatusDescription = "Read Failed";
                                        return;
                                    }

                                    bytesRead_ += bytesRead;
                                }
                            }
                            catch (Exception)
                            {
                                // Any exception while reading is answered the same way as a stream
                                // that ends early.
                                m_Response.StatusCode = 500;
                                context.Response.Write("Failed to read file");
                                m_Response.StatusDescription = "Read Failed";
                                return;
                            }

                            bytesReadTotal += bytesToRead;
                            contentLength -= bytesToRead;

                            // Each section is written and flushed before the next one is read, so
                            // only one section is held in memory at a time.
                            requestStream.Write(sectionData, 0, bytesToRead);
                            requestStream.Flush();
                        }
                    }
                }
                // The request stream is closed before GetResponse so the storage sees the end of
                // the body.
                requestStream.Close();
                requestStream = null;
                
                HttpWebResponse httpResponse = null;
                // GetResponse throws WebException for error statuses, and the outer catch turns
                // that into 400. Only 200 and 201 count as success here.
                using (response = req.GetResponse())
                {
                    httpResponse = (HttpWebResponse)response;
                    if (httpResponse.StatusCode == HttpStatusCode.OK || httpResponse.StatusCode == HttpStatusCode.Created)
                    {
                        m_Response.StatusCode = 200;
                        // The client gets the storage's own status, 200 or 201, which replaces the
                        // 200 set on the line above.
                        context.Response.StatusCode = (int)httpResponse.StatusCode;
                        context.Response.Write("Upload succeed");

                        try //It might not be able to report back the changes
                        {
                            StorageUploadHelper.OnFileUploaded(context, sessionId, alternatePath, meta_ur.ReportSizeChange, meta_ur.NeedsReport);
                        }
                        catch (Exception)
                        {
                        }

                        // The metadata body is sent only after the file. A WebException from it is
                        // swallowed so the upload still counts as done, and finally closes the
                        // stream.
                        if (meta != null)
                        {
                            try
                            {
                                using (requestStream = meta.GetRequestStream())
                                {
                                    requestStream.Write(metaCloudData, 0, metaCloudData.Length);
                                    requestStream.Flush();
                                    using (WebResponse r2 = meta.GetResponse())
                                    {
                                        HttpWebResponse metaResponse = (HttpWebResponse)r2;
                                        System.Diagnostics.Trace.WriteLine("failed : " + metaResponse.StatusCode);
                                    }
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
                                }
                            }
                        }
                    }
                    else
                    {
                        // Reached for statuses that GetResponse does not throw on but that are
                        // neither 200 nor 201.
                        context.Response.Write("Upload failed");
                        m_Response.StatusCode = 500;
                    }
                }
            }
            catch (Exception err)
            {
                // Any other exception, such as one from the helper, ends as 400 with its message
                // as the status description.
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = err.Message;
            }

        }

    }
}
