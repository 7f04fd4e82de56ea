/*
 * Accepts a browser form upload and relays its first file to storage. The form must carry
 * x_glad_token and, unless basic_upload is 'true', the destination x_glad_altpath. The token and
 * size fields go into context.Items for FileSysUserCache.CreateStorageUploadRequest, which returns
 * either a ready upload request or only a session result. The file is then streamed to that
 * request in chunks of at most 16384 bytes, or handed to the multipart helper. After a 200 or 201
 * answer, a domain notification is raised and any extra metadata request is sent.
 */
using System;
using System.Linq;
using System.Web;
using System.Net;
using System.IO;
using user;

namespace VelteZo
{
    public class ProxiedPostUploadHandler : IHttpHandler
    {
        private const int m_MaxChunkSize = 16354;
        /// <summary>
        /// Per-request response and request, set at the start of ProcessRequest and used for status
        /// updates in the read and response paths.
        /// </summary>
        private HttpResponse m_Response;
        private HttpRequest m_Request;

        /// <summary>
        /// Returning false keeps ASP.NET from reusing this instance across requests, which the
        /// per-request m_Request and m_Response fields rely on.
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
                // A request without a file ends with 400 before the token is checked.
                if (context.Request.Files.Count <= 0)
                {
                    context.Response.Write("No file uploaded");
                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Status = "400 Bad Request";
                    context.Response.StatusCode = 400;                    
                    return;
                }

                string x_glad_token = context.Request.Form["x_glad_token"];
                if (string.IsNullOrEmpty(x_glad_token))
                {
                    context.Response.AddHeader("Content-Type", "text/plain");
                    context.Response.Write("Please Set Cookie");
                    context.Response.Status = "401 Unauthorized";
                    context.Response.StatusCode = 401;
                    return;
                }

                // Form values are handed on in the context's items under the header names
                // CreateStorageUploadRequest reads (request headers cannot be written here).
                context.Items["x-glad-token"] = x_glad_token;

                //There Is A Basic Upload Option
                bool basic_upload = false;
                string basic_upload_str = context.Request.Form["basic_upload"];
                if (!string.IsNullOrEmpty(basic_upload_str))
                {
                    // Compare returns 0 on a case-insensitive match and String.Empty.Length is 0,
                    // so 'TRUE' and 'True' also turn basic upload on.
                    basic_upload = (String.Compare(basic_upload_str, "true", true) == System.String.Empty.Length);
                }

                String target = context.Request.Form["x_glad_altpath"];
                if (!basic_upload)
                {
                    if (string.IsNullOrEmpty(target))
                    {
                        context.Response.StatusCode = 400;
                        context.Response.StatusDescription = "destination path";
                        context.Response.Write("Bad Request");
                        return;
                    }
                }
                else
                {
                    // In basic mode the target is the file's own name, with any client-side folder
                    // cut off at the last backslash, placed under x_glad_altpath when that is
                    // given: C:\docs\a.txt with path 'inbox' gives 'inbox/a.txt'.
                    String filename = context.Request.Files[0].FileName;
                    int slashPosition = filename.LastIndexOf('\\');

                    if (slashPosition != -1)
                        filename = filename.Substring(slashPosition + 1);

                    if (string.IsNullOrEmpty(target))
                    {
                        target = filename;
                    }
                    else
                    {
                        target += "/";
                        target += filename;
                    }
                }

                string size = context.Request.Form["x_glad_size"];
                string original_size = context.Request.Form["x_glad_original_size"];
                // The two size fields are passed on only as a pair; one without the other is
                // dropped.
                if (!string.IsNullOrEmpty(size) && !string.IsNullOrEmpty(original_size))
                {
                    context.Items["x-glad-size"] = size;
                    context.Items["x-glad-original-size"] = original_size;
                }

                HttpPostedFile uploadFile = context.Request.Files[0];
                Stream postStream = uploadFile.InputStream;
                int bytesToWrite = uploadFile.ContentLength; // whole length
                int bytesWritten = 0;
                // basic upload
                if (basic_upload)
                {                    
                    // Basic uploads always replace them with the posted length and an original
                    // size of '0'.
                    context.Items["x-glad-size"] = uploadFile.ContentLength + "";                   
                    context.Items["x-glad-original-size"] = "0";
                }
               
                System.Net.WebRequest postRequest = null;
                byte[] metaData = null;
                UploadResult ur = null;
                FileSysObjectDescriptor fsd = null;

                // Returns null when no direct request can be made; ur then decides between the
                // multipart path and a 401 carrying the reason. When set, postRequest and metaData
                // carry a second request sent only after a successful upload.
                WebRequest uploadRequest
                    = FileSysUserCache.CreateStorageUploadRequest(context, x_glad_token, target, uploadFile.ContentLength,
                        out postRequest, out metaData, out ur, out fsd);
                if (uploadRequest == null)
                {
                    // In multipart mode the helper posts the whole stream, and the handler answers
                    // 200 or 500 itself.
                    if (ur.Success && ur.NextStep == NEXT_STEP.MULTIPART.ToString("f"))
                    {                      
                        using (Stream uploadStream = postStream)
                        {
                            if (!PutUploadHandler.MultipartPost(ur, postStream).Success)
                            {
                                context.Response.StatusCode = 500;
                                return;
                            }
                        }
                        context.Response.StatusCode = 200;
                        return;
                    }

                    
                    context.Response.AddHeader("Content-Type", "text/plain");
                    if (ur != null)
                        context.Response.Write(ur.Reason);                    
                    m_Response.StatusDescription = "Access is denied";
                    context.Response.StatusCode = 401;
                    return;
                }
                        
                int myTimeout = uploadRequest.Timeout;
                // The timeout is raised to 24 hours (24 * 3600 * 1000 ms), so long uploads are not
                // cut off.
                uploadRequest.Timeout = 24 * 3600 * 1000;
                Stream fileStream = uploadRequest.GetRequestStream();

                WebResponse webResponse = null;
                // Copies exactly ContentLength bytes. Each pass fills a buffer of up to 16384
                // bytes, reading until the chunk is full, then writes it on. A 40,000-byte file
                // goes out as 16384, 16384 and 7232 bytes.
                while (bytesToWrite != 0)
                {
                    int chunkSize = bytesToWrite;
                    int totalRead = 0;
                    if (chunkSize > 16384)
                        chunkSize = 16384;

                    byte[] buffer = new byte[chunkSize];
                    using (MemoryStream memoryStream = new MemoryStream(buffer))
                    {
                        BinaryWriter bw = new BinaryWriter(memoryStream);

                        try
                        {
                            while (totalRead != chunkSize)
                            {
                                int read = postStream.Read(buffer, totalRead, chunkSize - totalRead);
                                // A read of 0 before the chunk is full means the posted stream
                                // ended early, so the handler answers 500 instead of looping
                                // forever.
                                if (read == 0)
                                {// something is wrong
                                    m_Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                                    context.Response.Write("Failed to read file");
                                    m_Response.StatusDescription = "Read Failed";
                                    return;
                                }
                                totalRead += read;
                            }
                        }
                        catch (Exception e)
                        {
                            m_Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                            context.Response.Write("Failed to read file");
                            m_Response.StatusDescription = "Read Failed";
                            return;
                        }

                        bytesWritten += chunkSize;
                        bytesToWrite -= chunkSize;

                        fileStream.Write(buffer, 0, chunkSize);
                        fileStream.Flush();
                    }
                }

                // Closing the request stream ends the body before the storage's answer is read.
                fileStream.Close();
                fileStream = null;
                using (webResponse = uploadRequest.GetResponse())
                {
                    HttpWebResponse httpWebResponse = (HttpWebResponse)webResponse;
                    // Both 200 and 201 count as success, and the storage's own code is passed back
                    // to the client.
                    if (httpWebResponse.StatusCode == HttpStatusCode.OK || httpWebResponse.StatusCode  == HttpStatusCode.Created)
                    {
                        m_Response.StatusCode = (int)HttpStatusCode.OK;
                        context.Response.StatusCode = (int)httpWebResponse.StatusCode;
                        context.Response.Write("Upload succeed");

                        try
                        {
                            // The domain notification is raised only after a successful upload,
                            // and an exception from it leaves the response unchanged.
                            if (fsd != null)
                                FileSysUserCache.FireDomainNotification(fsd.UserId, FileSysOperationType.Update, fsd, "");
                        }
                        catch (Exception exxx)
                        { 
                        }

                        // The metadata request is optional and goes after the file; its answer is
                        // only traced, and a WebException from it is ignored.
                        if (postRequest != null)
                        {
                            try
                            {
                                fileStream = postRequest.GetRequestStream();
                                fileStream.Write(metaData, 0, metaData.Length);
                                fileStream.Flush();
                                WebResponse r = postRequest.GetResponse();
                                using (HttpWebResponse eee = (HttpWebResponse)r)
                                {
                                    System.Diagnostics.Trace.WriteLine("failed : " + eee.StatusCode);
                                }
                            }
                            catch (WebException wee)
                            {
                            }
                            finally
                            {
                                if (fileStream != null)
                                {
                                    fileStream.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        context.Response.Write("Upload failed");
                        m_Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                    }
                }
            }
            catch (Exception e)
            {
                // Any other exception ends as 400, with the exception message as the status
                // description.
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = e.Message;
            }
        }
    }
}
