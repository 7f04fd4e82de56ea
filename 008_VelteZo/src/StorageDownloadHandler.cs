using System;
using System.IO;
using System.Web;

using user;

namespace VelteZo
{
    /// <summary>
    /// Serves a file-server download by ticket (filesvr.dn?t=...): the file the ticket from 005's
    /// download session names, with its MIME type. 400 without a ticket, 403 for a ticket that is
    /// forged or stale, 404 when the file is gone.
    /// </summary>
    public class StorageDownloadHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// The type the system knows for the file name's extension, else the framework's mapping.
        /// </summary>
        public static string GetMimeType(string filename)
        {
            return MimeType.GetMimeType(filename) ?? MimeMapping.GetMimeMapping(filename);
        }

        public void ProcessRequest(HttpContext context)
        {
            string ticket = context.Request.Params["t"];
            if (string.IsNullOrEmpty(ticket))
            {
                context.Response.StatusCode = 400;
                context.Response.Write("Bad Request. Parameter Missing.");
                return;
            }

            string path, userName, secret;
            FAILED_REASON reason = FileSys.ReadTicket(ticket, out path, out userName, out secret);
            if (reason != FAILED_REASON.SUCCESS)
            {
                context.Response.StatusCode = 403;
                context.Response.Write(reason.ToString("f"));
                return;
            }

            using (new Impersonation(userName, secret, path))
            {
                if (!FileSys.FileExists(path))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Write(FAILED_REASON.FILE_NOT_EXIST.ToString("f"));
                    return;
                }

                context.Response.BufferOutput = false;
                context.Response.ContentType = GetMimeType(Path.GetFileName(path));
                using (FileStream input = File.OpenRead(path))
                {
                    context.Response.AddHeader("Content-Length", input.Length.ToString());
                    input.CopyTo(context.Response.OutputStream, 16384);
                }
            }
        }
    }
}
