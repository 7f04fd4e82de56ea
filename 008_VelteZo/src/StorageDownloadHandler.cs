using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Web;

using user;

namespace VelteZo
{
    /// <summary>
    /// Serves a file-server download by ticket (filesvr.dn?t=...): the file the ticket from 005's
    /// download session names, with its MIME type. 400 without a ticket, 403 for a ticket that is
    /// forged or stale, 404 when the file is gone.
    /// The portal's download.dn, videodownload.dn, view.dn and thumb.dn (?f=path) serve a file of
    /// the caller's storage (see ServeUserFile).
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
            string name = Path.GetFileName(context.Request.FilePath).ToLowerInvariant();
            if (name != "filesvr.dn")
            {
                ServeUserFile(context, name);
                return;
            }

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

        /// <summary>
        /// The file f names (the portal writes '+' as ':' and '#' as '|' there) for the token of
        /// cookie y-glad-token: a download session of the namespace, whose bytes are sent on.
        /// view.dn and thumb.dn send an image scaled to fit w by h (either may be left out), any
        /// other file as it is. 401 without the cookie, 400 without f, 404 when no session is had,
        /// the storage's status when it refuses the file.
        /// </summary>
        void ServeUserFile(HttpContext context, string name)
        {
            HttpCookie cookie = context.Request.Cookies["y-glad-token"];
            if (cookie == null || String.IsNullOrEmpty(cookie.Value))
            {
                context.Response.StatusCode = 401;
                context.Response.Write("Please Set Cookie");
                return;
            }

            string path = context.Request.QueryString["f"];
            if (String.IsNullOrEmpty(path))
            {
                context.Response.StatusCode = 400;
                context.Response.Write("Bad Request. Parameter Missing.");
                return;
            }
            path = path.Replace(':', '+').Replace('|', '#');

            WcfClientLibStorage clientWcf = new WcfClientLibStorage();
            clientWcf.UserEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
            clientWcf.x_glad_token = cookie.Value;
            DownloadResult dr = clientWcf.Storage_CreateDownloadSession(path);
            if (!dr.Success || String.IsNullOrEmpty(dr.Url))
            {
                context.Response.StatusCode = 404;
                context.Response.Write(dr.Reason);
                return;
            }

            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(dr.Url);
            foreach (NamedValue nv in dr.Meta ?? new List<NamedValue>())
                if (!String.IsNullOrEmpty(nv.Value))
                    req.Headers.Add(nv.Name, nv.Value);

            WebResponse resp;
            try
            {
                resp = req.GetResponse();
            }
            catch (WebException e)
            {
                // The storage's own status (404 for a file that is gone), else 502.
                HttpWebResponse failed = e.Response as HttpWebResponse;
                context.Response.StatusCode = failed == null ? 502 : (int)failed.StatusCode;
                context.Response.Write(e.Message);
                return;
            }

            context.Response.BufferOutput = false;
            context.Response.ContentType = GetMimeType(Path.GetFileName(path));
            using (resp)
            using (Stream input = resp.GetResponseStream())
            {
                if (name != "view.dn" && name != "thumb.dn")
                {
                    input.CopyTo(context.Response.OutputStream, 16384);
                    return;
                }

                MemoryStream ms = new MemoryStream();
                input.CopyTo(ms);
                Image image;
                try
                {
                    image = Image.FromStream(ms);
                }
                catch (ArgumentException)
                {
                    ms.WriteTo(context.Response.OutputStream);
                    return;
                }

                using (image)
                {
                    int w, h;
                    int.TryParse(context.Request.QueryString["w"], out w);
                    int.TryParse(context.Request.QueryString["h"], out h);
                    double scale = Math.Min(w > 0 ? (double)w / image.Width : double.MaxValue, h > 0 ? (double)h / image.Height : double.MaxValue);
                    if (scale == double.MaxValue)
                        scale = 1;
                    ImageFormat format = image.RawFormat.Equals(ImageFormat.Jpeg) ? ImageFormat.Jpeg : ImageFormat.Png;
                    using (Bitmap scaled = new Bitmap(image, Math.Max(1, (int)Math.Round(image.Width * scale)), Math.Max(1, (int)Math.Round(image.Height * scale))))
                    using (MemoryStream output = new MemoryStream())
                    {
                        scaled.Save(output, format);
                        context.Response.ContentType = format.Equals(ImageFormat.Jpeg) ? "image/jpeg" : "image/png";
                        output.WriteTo(context.Response.OutputStream);
                    }
                }
            }
        }
    }
}
