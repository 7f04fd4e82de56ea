/*
 * Accepts a file body sent to this server and forwards it as a multipart/form-data POST to a URL
 * named by the caller. ProcessRequest checks the sign-in token and the x-glad-form-* headers, then
 * streams the request body through UploadFilesToRemoteUrl. MultipartPost does the same upload from
 * an UploadResult and may then post a second, string-only part to a follow-up URL through
 * UploadStringToRemoteUrl. Each helper reports failure through a Result with Success false and
 * Reason holding the exception message, and does not throw.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

using user;

namespace VelteZo
{
    public class StoragePutUploadHandler : IHttpHandler
    {
        // uploaded to this intermediate location this handler will get the form-action url 
        // then it will read the content-type and content to be uploaded then call out 
        // to the form-action url

        public bool IsReusable
        {
            // Returning false makes ASP.NET create a new handler for each request, so no
            // per-request state is shared between requests.
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Only a signed-in user (cookie y-glad-token or header x-glad-token) has a body posted on.
                HttpCookie cookie = context.Request.Cookies["y-glad-token"];
                // A non-empty cookie wins; only if the cookie is absent or empty is the header
                // read, so a request carrying both is judged by the cookie alone.
                String token = cookie != null && !String.IsNullOrEmpty(cookie.Value) ? cookie.Value : context.Request.Headers["x-glad-token"];
                if (!AccessTicket.GetUserGuidByIdentityTicket(token).Success)
                {
                    // The method stops here, so the body is never read or forwarded for a caller
                    // whose token does not resolve.
                    context.Response.StatusCode = 401;
                    return;
                }

                // This header is the target of the outgoing POST.
                String actionUrl = context.Request.Headers["x-glad-form-action"];
                if (String.IsNullOrEmpty(actionUrl))
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "Missing form-action";
                    return;
                }

                // The filename is required because it fills the title form field and the filename
                // of the file part, and it picks the MIME type.
                String fileNewName = context.Request.Headers["x-glad-form-filename"];
                if (String.IsNullOrEmpty(fileNewName))
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "Missing form-filename";
                    return;
                }

                String fileField = context.Request.Headers["x-glad-form-filefield"];
                if (String.IsNullOrEmpty(fileField))
                {
                    // Same default as inside UploadFilesToRemoteUrl, so an absent header and an
                    // empty one behave alike.
                    fileField = "File1";
                }

                Result uploadResult;
                // The using block disposes the request stream after the forward, whatever
                // UploadFilesToRemoteUrl returns.
                using (Stream inputStream = context.Request.InputStream)
                {
                    uploadResult = UploadFilesToRemoteUrl(actionUrl, fileField, fileNewName, inputStream); 
                }

                if (!uploadResult.Success)
                {
                    // A failed forward is reported to the caller as 400 with the remote error text
                    // as the status description, not as a server error.
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = uploadResult.Reason;
                    return;
                }
                
                context.Response.StatusCode = 200;

            }
            catch (Exception err)
            {
                // Anything thrown above, such as a header read, ends as 400 carrying the exception
                // message.
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = err.Message;

            }
        }

        /// <summary>
        /// Runs two POSTs in order: first the stream to ur.Url, then, only if a MultipartPost
        /// parameter equals "true", a string body to the SignedChangeLogUri parameter. If the first
        /// fails, its Result is returned and the second is never tried.
        /// </summary>
        public static Result MultipartPost(UploadResult ur, Stream inputStream)
        {
            Result result = new Result();

            try
            {
                string strSignedChangeLog = null;
                string strChangeLog = null;

                string strPostFileField = null;
                string strPostFileName = null;

                // Defaults to "false", so without a matching parameter only the first upload
                // happens.
                string strMultipartPost = "false";
                // post content

                result = UploadFilesToRemoteUrl(ur.Url, ur.FormPostFileField, ur.FormPostFileName, inputStream);
                if (result.Success == false)
                    return result;

                // handle response

                foreach (NamedValue item in ur.Para)
                {
                    // Names are compared ignoring case, and a later parameter with the same name
                    // overwrites an earlier one.
                    if (0 == String.Compare(item.Name, "SignedChangeLogUri", true))
                    {
                        strSignedChangeLog = item.Value;
                    }
                    else if (0 == String.Compare(item.Name, "ChangeLog", true))
                    {
                        strChangeLog = item.Value;
                    }
                    else if (0 == String.Compare(item.Name, "FormPostFileField", true))
                    {
                        strPostFileField = item.Value;
                    }
                    else if (0 == String.Compare(item.Name, "MultipartPost", true))
                    {
                        strMultipartPost = item.Value;
                    }
                    else if (0 == String.Compare(item.Name, "FormPostFileName", true))
                    {
                        strPostFileName = item.Value;
                    }
                }

                // handle changelog

                String sMetaAuthToken = "Web\tweb\t";
                // If no ChangeLog parameter was given, concatenating null adds nothing and the
                // body is just the fixed tab-separated prefix.
                sMetaAuthToken += strChangeLog;

                // When this branch runs, the second upload's Result replaces the first, so the
                // caller sees only the change-log outcome.
                if (0 == String.Compare(strMultipartPost, "true", true))
                {
                    result = UploadStringToRemoteUrl(strSignedChangeLog, strPostFileField, strPostFileName, sMetaAuthToken);
                }
                
            }
            catch (Exception err)
            {
                // The Result here may already hold the first upload's success; it is overwritten
                // with the failure.
                result.Success = false;
                result.Reason = err.Message;
            }
            return result;
        }

        /// <summary>
        /// Builds the multipart body by hand on the request stream: two text fields, title and
        /// details, then one file part whose bytes are copied from inputStream, then the closing
        /// boundary. A remote error status makes GetResponse throw, and that becomes Success false
        /// with the message.
        /// </summary>
        public static Result UploadFilesToRemoteUrl(string url, string filefieldname, string filename, System.IO.Stream inputStream)
        {
            Result result = new Result();

            try
            {
                // The boundary is 27 dashes plus the current tick count in hex, e.g. ticks 255
                // gives the dashes followed by "ff"; it only has to differ from the content.
                String boundary = "---------------------------" + System.DateTime.Now.Ticks.ToString("x");
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

                // ServicePoint settings are shared by requests to the same host, so these limits
                // also affect other requests to that host.
                req.ServicePoint.ConnectionLeaseTimeout = 20000; //20 seconds
                req.ServicePoint.MaxIdleTime = 60000; //1 minute
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                req.Method = "POST";

                // Build up the post message header
                using (Stream s = req.GetRequestStream())
                {
                    // Every part starts with CRLF, two dashes and the boundary; the leading CRLF
                    // ends the previous part's content.
                    byte[] newLine_BoundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                    string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";

                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("title", filename);
                    nvc.Add("details", "Uploaded by Tallanor Cloud");
                    // Writes the title and details parts in insertion order, each value encoded as
                    // UTF-8.
                    foreach (string key in nvc.Keys)
                    {
                        s.Write(newLine_BoundaryBytes, 0, newLine_BoundaryBytes.Length);
                        string formitem = string.Format(formdataTemplate, key, nvc[key]);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        s.Write(formitembytes, 0, formitembytes.Length);
                    }
                    // This boundary opens the file part that follows.
                    s.Write(newLine_BoundaryBytes, 0, newLine_BoundaryBytes.Length);

                    string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}; charset=utf-8\r\n\r\n";

                    if (String.IsNullOrEmpty(filefieldname))
                    {
                        filefieldname = "File1";
                    }
                    // The part's Content-Type comes from the filename, so e.g. "report.txt" and
                    // "report" may get different types.
                    string header = string.Format(headerTemplate, filefieldname, filename, StorageDownloadHandler.GetMimeType(filename));
                    byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                    s.Write(headerbytes, 0, headerbytes.Length);

                    byte[] buffer = new byte[1024];
                    int bytesRead = 0;
                    // Copies in 1 KB chunks until Read returns 0, so the whole body is never held
                    // in memory at once.
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        s.Write(buffer, 0, bytesRead);
                    }

                    // The closing boundary ends with two extra dashes, which marks the last part
                    // for the receiver.
                    byte[] newLine_EndingBoundaryMarkbytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                    s.Write(newLine_EndingBoundaryMarkbytes, 0, newLine_EndingBoundaryMarkbytes.Length);

                    inputStream.Close();
                    s.Flush();
                    s.Close();
                }

                // The POST is only sent and checked when the response is requested; the response
                // body is not read.
                using (WebResponse wresp = req.GetResponse())
                {
                    wresp.Close();
                }

                result.Success = true;

            }
            catch (Exception err)
            {
                result.Success = false;
                result.Reason = err.Message;
            }

            return result;
        }

        /// <summary>
        /// Same multipart layout as UploadFilesToRemoteUrl, but the file part's content is the
        /// string argument encoded as UTF-8 rather than bytes copied from a stream.
        /// </summary>
        public static Result UploadStringToRemoteUrl(string url, string filefieldname, string filename, String inputStream)
        {
            Result result = new Result();

            try
            {
                String boundary = "---------------------------" + System.DateTime.Now.Ticks.ToString("x");
                HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);

                req.ServicePoint.ConnectionLeaseTimeout = 20000; //20 seconds
                req.ServicePoint.MaxIdleTime = 60000; //1 minute
                req.ContentType = "multipart/form-data; boundary=" + boundary;
                req.Method = "POST";

                // Build up the post message header
                using (Stream s = req.GetRequestStream())
                {
                    byte[] newLine_BoundaryBytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "\r\n");

                    string formdataTemplate = "Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";

                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("title", filename);
                    nvc.Add("details", "Uploaded by Tallanor Cloud");
                    foreach (string key in nvc.Keys)
                    {
                        s.Write(newLine_BoundaryBytes, 0, newLine_BoundaryBytes.Length);
                        string formitem = string.Format(formdataTemplate, key, nvc[key]);
                        byte[] formitembytes = System.Text.Encoding.UTF8.GetBytes(formitem);
                        s.Write(formitembytes, 0, formitembytes.Length);
                    }
                    s.Write(newLine_BoundaryBytes, 0, newLine_BoundaryBytes.Length);

                    string headerTemplate = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}; charset=utf-8\r\n\r\n";

                    if (String.IsNullOrEmpty(filefieldname))
                    {
                        filefieldname = "File1";
                    }

                    string header = string.Format(headerTemplate, filefieldname, filename, StorageDownloadHandler.GetMimeType(filename));
                    byte[] headerbytes = System.Text.Encoding.UTF8.GetBytes(header);
                    s.Write(headerbytes, 0, headerbytes.Length);

                    // The string is turned into bytes in one step, so its whole encoded form is
                    // held in memory.
                    byte[] localBytes = System.Text.Encoding.UTF8.GetBytes(inputStream);
                    s.Write(localBytes, 0, localBytes.Length);

                    byte[] newLine_EndingBoundaryMarkbytes = System.Text.Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
                    s.Write(newLine_EndingBoundaryMarkbytes, 0, newLine_EndingBoundaryMarkbytes.Length);

                    s.Flush();
                    s.Close();
                }

                // As in the stream version, a remote error status surfaces here as an exception
                // and becomes a failed Result.
                using (WebResponse wresp = req.GetResponse())
                {
                    wresp.Close();
                }

                result.Success = true;

            }
            catch (Exception err)
            {
                result.Success = false;
                result.Reason = err.Message;
            }

            return result;
        }
    }
}
