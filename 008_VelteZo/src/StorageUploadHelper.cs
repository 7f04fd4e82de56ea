/*
 * Prepares and finishes direct uploads to storage through a WCF client aimed at the current
 * load-balancer node's namespace server and authenticated by the caller's token.
 * CreateStorageUploadRequest asks CreateDirectUploadSession for a session, reads the target URL
 * and an optional change-log URL and body from the session's parameters, and builds an unsent PUT
 * or POST request whose headers come from the session metadata. It can also build a change-log PUT
 * whose headers come from the signed metadata. OnFileUploaded reports a size change and an update
 * notification for a path. Both read sizes from the context's items first and the request headers
 * second.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Net;
using System.Collections.Generic;
using System.ServiceModel;

using System.IO;

using user;


namespace VelteZo
{
    public class StorageUploadHelper
    {

        /// <summary>
        /// oldSize and newSize are not used; the sizes sent come from x-glad-size and
        /// x-glad-original-size in the context's items (set by the handlers) or request headers.
        /// </summary>
        public static UploadResult CreateDirectUploadSession(HttpContext Context ,string path, string token, long oldSize, long newSize)
        {
            UploadResult up = new UploadResult();

            WcfClientLibStorage clientWcf = new WcfClientLibStorage();
            clientWcf.UserEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
            clientWcf.x_glad_token = token;

            // The "as string" cast means an item that is missing or not a string falls back to the
            // header of the same name.
            clientWcf.x_glad_size = (Context.Items["x-glad-size"] as string) ?? Context.Request.Headers["x-glad-size"];
            clientWcf.x_glad_original_size = (Context.Items["x-glad-original-size"] as string) ?? Context.Request.Headers["x-glad-original-size"];

            UploadResult outUp = clientWcf.Storage_CreateUploadSession(path, "namespace");
            // A license limit is reported to callers as the file-quota reason, with Success forced
            // false. ToString("f") yields the enum member's name, which is what Reason is compared
            // against.
            if (outUp.Reason != null &&  outUp.Reason == FAILED_REASON.LICENSE_EXCEEDED.ToString("f") )
            {
                outUp.Success = false;
                outUp.Reason = FAILED_REASON.ADD_FILE_QUOTA_EXCEEDED.ToString("f");
                return outUp;
            }
            
            if(outUp.Success && outUp.NextStep ==  NEXT_STEP.DirectUploadWAZ.ToString("f"))
            {
               // outUp is the temp upload ticket
                return outUp;
            }


            return outUp;
        }

        public static void OnFileUploaded(HttpContext  Context, string token , string path, bool reportSize, bool reportchange)
        {
            string s_OriginalSize = (Context.Items["x-glad-original-size"] as string) ?? Context.Request.Headers["x-glad-original-size"];
            string s_NewSize = (Context.Items["x-glad-size"] as string) ?? Context.Request.Headers["x-glad-size"];

            long newSize = 0;
            long originalSize = 0;

            WcfClientLibStorage clientWcf = new WcfClientLibStorage();
            clientWcf.UserEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
            clientWcf.x_glad_token = token;

            // TryParse leaves 0 on failure, so a missing or unparsable size such as "abc" is
            // reported as 0.
            if (reportSize)
            {
                if (!string.IsNullOrEmpty(s_OriginalSize))
                    long.TryParse(s_OriginalSize, out originalSize);

                if (!string.IsNullOrEmpty(s_NewSize))
                    long.TryParse(s_NewSize, out newSize);

                // Report failures are swallowed so that the change notification below is still
                // attempted.
                try
                {
                    clientWcf.ReportChange(true, path, originalSize, newSize);
                }
                catch (Exception)
                {
                }
            }
    
            try
            {
            // Notification failures are swallowed too; the method never throws from the WCF calls.
            if (reportchange)
            {
                clientWcf.FireChangeNotification("updatefile", path, "");

            }
            }
            catch (Exception)
            {

            }
            return;
        }

        /// <summary>
        /// Returns null when the session fails, when it asks for DirectUploadWAZ, or when no URL is
        /// found; the out requests stay null in those cases, while ur is always set.
        /// </summary>
        public static WebRequest CreateStorageUploadRequest(HttpContext Context, string Token, string Uri, long TotalSize, out WebRequest ChangeLogRequest , out byte[] ChangeLogBytes, out UploadResult ur)
        {
            ur = CreateDirectUploadSession(Context, Uri, Token, 0, TotalSize);
            string ChangeLogUrl = null;
            string ChangeLogBody = null ;


            ChangeLogRequest = null;
            ChangeLogBytes = null ;


            if (!ur.Success) return null;
            if (ur.NextStep == NEXT_STEP.DirectUploadWAZ.ToString("f"))
            {
                
                //This is not supported
                return null;
            }
            else
            { 

                 string uri = "";
                 // Names match case-insensitively, and if a name repeats, the last value wins.
                 foreach (NamedValue nv in ur.Para)
                 {
                     if (String.Compare(nv.Name, "url", true) == 0)
                     {
                         uri = nv.Value;
                     }
                     else if (String.Compare(nv.Name, "SignedChangeLogUri", true) == 0)
                     {
                         ChangeLogUrl = nv.Value;
                     }
                     else if (String.Compare(nv.Name, "ChangeLog", true) == 0)
                     {
                         ChangeLogBody = nv.Value;
                     }
                 }

                 // The "url" parameter takes precedence; ur.Url is only the fallback.
                 if (string.IsNullOrEmpty(uri))
                 {
                     uri = ur.Url;

                     if (string.IsNullOrEmpty(uri))
                         return null;
                 }

                 WebRequest httpReq = WebRequest.Create(uri);

                 ((HttpWebRequest)httpReq).ServicePoint.ConnectionLeaseTimeout = 20000;
                 ((HttpWebRequest)httpReq).ServicePoint.MaxIdleTime = 60000;

                 // Cleared so that only the session metadata can set a content type.
                 httpReq.ContentType = "";

                 httpReq.Method = "PUT";

                 // Any method other than "POST" keeps PUT.
                 if (ur.Method == "POST")
                 {
                     httpReq.Method = ur.Method;
                 }

                 // The caller must write exactly TotalSize bytes, or HttpWebRequest rejects the
                 // body.
                 httpReq.ContentLength = TotalSize;

                 if (ur.Meta != null)
                 {
                     foreach (NamedValue nv in ur.Meta)
                     {
                         // An empty value or the text "null" means the header should be absent.
                         // Content-Type is cleared through its property, and any other header is
                         // removed, with failures from removing restricted headers ignored.
                         if (String.IsNullOrEmpty(nv.Value) || string.Compare(nv.Value, "null", true) == 0)
                         {
                             if (string.Compare(nv.Name, "Content-Type", true) == 0)
                                 httpReq.ContentType = "";
                             else
                             {
                                 try
                                 {
                                     httpReq.Headers.Remove(nv.Name);
                                 }
                                 catch (Exception)
                                 {
                                 }
                             }

                             continue;
                         }

                         if (string.Compare(nv.Name, "Content-Type", true) == 0)
                             httpReq.ContentType = nv.Value;
                         else
                             httpReq.Headers[nv.Name] = nv.Value;

                     }
                 }

                 if (!string.IsNullOrEmpty(ChangeLogUrl))
                 {
                     ChangeLogRequest = WebRequest.Create(ChangeLogUrl);

                     ((HttpWebRequest)ChangeLogRequest).ServicePoint.ConnectionLeaseTimeout = 20000;
                     ((HttpWebRequest)ChangeLogRequest).ServicePoint.MaxIdleTime = 60000;

                     // The body is the fixed prefix followed by the session's ChangeLog value.
                     // ContentLength is the UTF-8 byte count, so a body containing "é" counts 2
                     // bytes for it.
                     string changeLog = "Web\tweb\t";
                     changeLog += ChangeLogBody;

                     ChangeLogBytes = System.Text.Encoding.UTF8.GetBytes(changeLog);

                     ChangeLogRequest.ContentType = "";

                     ChangeLogRequest.Method = "PUT";
                     ChangeLogRequest.ContentLength = ChangeLogBytes.Length;

                     // The signed metadata follows the same empty-or-"null" removal rules as Meta
                     // above.
                     if (ur.SignedMeta != null)
                     {
                         foreach (NamedValue nv in ur.SignedMeta)
                         {
                             if (String.IsNullOrEmpty(nv.Value) || string.Compare(nv.Value, "null", true) == 0)
                             {
                                 if (string.Compare(nv.Name, "Content-Type", true) == 0)
                                     ChangeLogRequest.ContentType = "";
                                 else
                                 {
                                     try
                                     {
                                         ChangeLogRequest.Headers.Remove(nv.Name);
                                     }
                                     catch (Exception)
                                     {
                                     }
                                 }

                                 continue;
                             }

                             if (string.Compare(nv.Name, "Content-Type", true) == 0)
                                 ChangeLogRequest.ContentType = nv.Value;
                             else
                                 ChangeLogRequest.Headers[nv.Name] = nv.Value;

                         }
                     }
                 }

                // Neither request has been sent or had its body written; the change-log request
                // goes back through the out parameter.
                return httpReq;
            }
        }
    }
}
