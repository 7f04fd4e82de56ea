/*
 * Relays an uploaded body to another URL as a multipart/form-data POST, either for a signed-in
 * HTTP caller (ProcessRequest) or from a user.UploadResult (MultipartPost). MultipartPost can then
 * send a second multipart POST that carries a change-log text. Both upload methods build the same
 * body: two text fields, "title" and "details", then one file part, then the closing boundary.
 * UploadFilesToRemoteUrl copies a Stream into the file part, while UploadStringToRemoteUrl writes
 * a UTF-8 string there. Each method reports through a user.Result, and any exception is caught and
 * its message becomes Reason.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.IO;
using System.Web.SessionState;
using System.Timers;

using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Security.Cryptography;
using System.Net;
using System.Collections.Specialized;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices;

namespace VelteZo
{
    /// <summary>
    /// ASP.NET handler that checks the caller's token, reads the target URL and the file names from
    /// request headers, and forwards the request body.
    /// </summary>
    public class PutUploadHandler : System.Web.IHttpHandler
    {
        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request instead of
        /// reusing one.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: token (401), form-action (400), then filename (400).
        /// The upload runs only after all three pass, and any exception thrown anywhere ends as 400
        /// with the exception message as the status description.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Only a signed-in user (cookie y-glad-token or header x-glad-token) has a body posted on.
                HttpCookie cookie = context.Request.Cookies["y-glad-token"];
                // A cookie that is present and non-empty wins. Otherwise the x-glad-token header
                // is used, which may itself be null.
                string token = cookie != null && !string.IsNullOrEmpty(cookie.Value) ? cookie.Value : context.Request.Headers["x-glad-token"];
                // Only the Success flag of the lookup is used; the user identity it returns is not
                // read here.
                if (!user.AccessTicket.GetUserGuidByIdentityTicket(token).Success)
                {
                    context.Response.StatusCode = 401;
                    return;
                }

                // The header value is passed unchanged as the URL of the outgoing POST.
                string destination = context.Request.Headers["x-glad-form-action"];

                if (string.IsNullOrEmpty(destination))
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "Missing form-action";
                    return;
                }

                string filename = context.Request.Headers["x-glad-form-filename"];
                if (string.IsNullOrEmpty(filename))
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = "Missing form-filename";
                    return;
                }

                // Same "File1" default as inside the upload methods, so an empty header and a
                // missing header behave alike.
                string filefieldname = context.Request.Headers["x-glad-form-filefield"];
                if (string.IsNullOrEmpty(filefieldname))
                {
                    filefieldname = "File1";
                }

                user.Result uploadResult;
                // UploadFilesToRemoteUrl also closes this stream once copied, so disposing it
                // again at the end of the using block is the second release.
                using (Stream stream = context.Request.InputStream)
                {
                    uploadResult = UploadFilesToRemoteUrl(destination, filefieldname, filename, stream);
                }

                // The remote failure reason, usually an exception message, is shown to the caller
                // as the HTTP status description.
                if (!uploadResult.Success)
                {
                    context.Response.StatusCode = 400;
                    context.Response.StatusDescription = uploadResult.Reason;
                    return;
                }

                // 200 is reached only when GetResponse in the upload method returned without
                // throwing.
                context.Response.StatusCode = 200;
            }
            catch (Exception x)
            {
                context.Response.StatusCode = 400;
                context.Response.StatusDescription = x.Message;
            }
        }

        /// <summary>
        /// Two steps. First the stream goes to ur.Url using ur's file field and file name, and a
        /// failure returns at once. Then ur.Para decides whether a second POST of a change-log
        /// string goes to another URL.
        /// </summary>
        public static user.Result MultipartPost(user.UploadResult ur, Stream inputStream)
        {
            user.Result resultPost = new user.Result();

            try
            {
                string postUrl = null;
                string changeLog = null;
                string filefieldName = null;
                string filename = null;
                // Defaults to "false", so the second POST happens only when Para holds a
                // MultipartPost entry equal to "true", ignoring case.
                string multipartPost = "false";

                resultPost = UploadFilesToRemoteUrl(ur.Url, ur.FormPostFileField, ur.FormPostFileName, inputStream);
                if (!resultPost.Success)
                    return resultPost;

                // Names are matched ignoring case, and unknown names are skipped. If a name
                // repeats, its last value wins, because each match simply reassigns.
                foreach (user.NamedValue nv in ur.Para)
                {
                    if (string.Compare(nv.Name, "SignedChangeLogUri", true) == 0)
                    {
                        postUrl = nv.Value;
                        continue;
                    }
                    if (string.Compare(nv.Name, "ChangeLog", true) == 0)
                    {
                        changeLog = nv.Value;
                        continue;
                    }
                    if (string.Compare(nv.Name, "FormPostFileField", true) == 0)
                    {
                        filefieldName = nv.Value;
                        continue;
                    }
                    if (string.Compare(nv.Name, "MultipartPost", true) == 0)
                    {
                        multipartPost = nv.Value;
                        continue;
                    }
                    if (string.Compare(nv.Name, "FormPostFileName", true) == 0)
                    {
                        filename = nv.Value;
                        continue;
                    }
                }
                
                // The text is the prefix plus the change log. For changeLog "fix" the result is
                // "Web\tweb\tfix"; a null changeLog adds nothing.
                string messageContent = "Web\tweb\t";
                messageContent += changeLog;

                // When this runs, its result replaces the first upload's result. Otherwise the
                // successful first result is returned.
                if (string.Compare(multipartPost, "true", true) == 0)
                {
                    resultPost = UploadStringToRemoteUrl(postUrl, filefieldName, filename, messageContent);
                }
            }
            catch (Exception x)
            {
                resultPost.Success = false;
                resultPost.Reason = x.Message;
            }

            return resultPost;
        }

        /// <summary>
        /// Streams inputStream as the file part of a multipart POST to url. It returns Success true
        /// only after the server's response is received.
        /// </summary>
        public static user.Result UploadFilesToRemoteUrl(string url, string filefieldname, string filename, Stream inputStream)
        {
            user.Result InitUploadResult = new user.Result();

            try
            {
                // 封送处理数据边界
                string m_BoundaryString = "---------------------------" + DateTime.Now.Ticks.ToString("x");

                // The boundary built above is 27 dashes followed by the current tick count in hex,
                // and every part delimiter below reuses it.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                // Connections to this endpoint are recycled 20 s after opening and dropped after
                // 60 s idle.
                request.ServicePoint.ConnectionLeaseTimeout = 20000;
                request.ServicePoint.MaxIdleTime = 60000;
                request.ContentType = "multipart/form-data; boundary=" + m_BoundaryString;
                request.Method = "POST";
                // The method and content type must be set before this call, because opening the
                // request stream begins sending the request.
                Stream postStream = request.GetRequestStream();

                try
                {
                    // 填写文本值
                    byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + m_BoundaryString + "\r\n");
                    // Each text field is written as "\r\n--boundary\r\n", then the
                    // Content-Disposition line, a blank line and the value. The value ends where
                    // the next delimiter's leading CRLF begins.
                    string tpl = "Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
                    NameValueCollection valuesCollection = new NameValueCollection();
                    // The fields go out in the order added, title then details, and title carries
                    // the file name.
                    valuesCollection.Add("title", filename);
                    valuesCollection.Add("details", "Uploaded by Tallanor Cloud");

                    foreach (string key in valuesCollection.Keys)
                    {
                        postStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                        string formitem = string.Format(tpl, key, valuesCollection[key]);
                        byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                        postStream.Write(formitembytes, 0, formitembytes.Length);
                    }

                    // 填写文件头
                    postStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    // The file part gets its own Content-Disposition with the filename plus a
                    // Content-Type taken from DownloadHandler.GetMimeType for the filename.
                    string filetpl = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}; charset=utf-8\r\n\r\n";

                    if (string.IsNullOrEmpty(filefieldname))
                    {
                        filefieldname = "File1";
                    }

                    // The file name is placed inside the quotes exactly as given.
                    string header = string.Format(filetpl, filefieldname, filename, DownloadHandler.GetMimeType(filename));
                    byte[] headerbytes = Encoding.UTF8.GetBytes(header);

                    postStream.Write(headerbytes, 0, headerbytes.Length);

                    // 填写文件内容
                    byte[] buffer = new byte[1024];
                    int bytesRead = 0;

                    // Copies in 1024-byte chunks until Read returns 0, so the body is never held
                    // whole in memory.
                    while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
                    {
                        postStream.Write(buffer, 0, bytesRead);
                    }

                    // 填写尾部边界
                    byte[] boundaryBytesEnd = Encoding.ASCII.GetBytes("\r\n--" + m_BoundaryString + "--\r\n");
                    // The trailing "--" after the boundary marks the end of the multipart body.
                    postStream.Write(boundaryBytesEnd, 0, boundaryBytesEnd.Length);

                    // The caller's stream is closed here, so it can't be read again after this
                    // call.
                    inputStream.Close();
                    postStream.Flush();
                    postStream.Close();
                }
                finally
                {
                    // Runs even when a write throws, so the request stream is released on failure
                    // too.
                    if (postStream != null)
                        ((IDisposable)postStream).Dispose();
                }

                // GetResponse completes the request and waits for the reply. An HTTP error status
                // makes it throw a WebException, which the outer catch turns into Success false.
                // The response body is not read.
                using(WebResponse response = request.GetResponse())
                { 
                    response.Close();
                }
                

                InitUploadResult.Success = true;
            }
            catch (Exception ex)
            {
                // Any failure, from building the request to the response, is reported only as the
                // exception message.
                InitUploadResult.Success = false;
                InitUploadResult.Reason = ex.Message;
            }

            return InitUploadResult;
        }

        /// <summary>
        /// Same multipart layout as UploadFilesToRemoteUrl, but the file part's content is the
        /// string parameter, encoded as UTF-8.
        /// </summary>
        public static user.Result UploadStringToRemoteUrl(string url, string filefieldname, string filename, string inputStream)
        {
            user.Result InitUploadResult = new user.Result();

            try
            {
                // 封送处理数据边界
                string m_BoundaryString = "---------------------------" + DateTime.Now.Ticks.ToString("x");

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.ServicePoint.ConnectionLeaseTimeout = 20000;
                request.ServicePoint.MaxIdleTime = 60000;
                request.ContentType = "multipart/form-data; boundary=" + m_BoundaryString;
                request.Method = "POST";
                Stream postStream = request.GetRequestStream();

                try
                {
                    // 填写文本值
                    byte[] boundaryBytes = Encoding.ASCII.GetBytes("\r\n--" + m_BoundaryString + "\r\n");
                    string tpl = "Content-Disposition: form-data; name=\"{0}\";\r\n\r\n{1}";
                    NameValueCollection valuesCollection = new NameValueCollection();
                    valuesCollection.Add("title", filename);
                    valuesCollection.Add("details", "Uploaded by Tallanor Cloud");

                    foreach (string key in valuesCollection.Keys)
                    {
                        postStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                        string formitem = string.Format(tpl, key, valuesCollection[key]);
                        byte[] formitembytes = Encoding.UTF8.GetBytes(formitem);
                        postStream.Write(formitembytes, 0, formitembytes.Length);
                    }

                    // 填写文件头
                    postStream.Write(boundaryBytes, 0, boundaryBytes.Length);
                    string filetpl = "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\nContent-Type: {2}; charset=utf-8\r\n\r\n";

                    if (string.IsNullOrEmpty(filefieldname))
                    {
                        filefieldname = "File1";
                    }

                    string header = string.Format(filetpl, filefieldname, filename, DownloadHandler.GetMimeType(filename));
                    
                    byte[] headerbytes = Encoding.UTF8.GetBytes(header);
                    postStream.Write(headerbytes, 0, headerbytes.Length);

                    // 填写文件内容
                    byte[] inputStreamBytes = Encoding.UTF8.GetBytes(inputStream);
                    // The whole string is encoded and written in one call rather than copied in
                    // chunks.
                    postStream.Write(inputStreamBytes, 0, inputStreamBytes.Length);

                    // 填写尾部边界
                    byte[] boundaryBytesEnd = Encoding.ASCII.GetBytes("\r\n--" + m_BoundaryString + "--\r\n");
                    postStream.Write(boundaryBytesEnd, 0, boundaryBytesEnd.Length);

                    postStream.Flush();
                    postStream.Close();
                }
                finally 
                {
                    if(postStream!=null)
                        ((IDisposable)postStream).Dispose();
                }

                // As in UploadFilesToRemoteUrl, an error status throws here, so Success is set
                // only after a response arrives.
                using(WebResponse responseForMessage = request.GetResponse())
                {
                    responseForMessage.Close();
                }
                
                InitUploadResult.Success = true;
            }
            catch (Exception x)
            {
                InitUploadResult.Success = false;
                InitUploadResult.Reason = x.Message;
            }

            return InitUploadResult;
        }
    }
}
