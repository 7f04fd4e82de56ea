using System;
using System.Web;
using Microsoft.WindowsAzure.StorageClient;

namespace VelteZo
{
    /// <summary>
    /// The gladazure upload.up address that Service1.UploadFile hands out: the client PUTs the file's
    /// body here with the headers the upload session named, x-glad-altpath (the path, URL-encoded)
    /// and x-glad-storeconfig (the storage descriptor, encrypted with AccessTicket type 1). The body
    /// is written to the blob at that path of the descriptor's account and folder; 200 answers a
    /// stored file.
    /// </summary>
    public class AzureUploadHandler : IHttpHandler
    {
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                string xml = user.AccessTicket.Decrypt(context.Request.Headers["x-glad-storeconfig"], 1);
                string path = HttpUtility.UrlDecode(context.Request.Headers["x-glad-altpath"]);

                if ((xml == null) || string.IsNullOrEmpty(path))
                {
                    context.Response.StatusCode = 400;
                    context.Response.Write("Bad Request. Parameter Missing.");
                    return;
                }

                user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
                gsd.fromXml(xml);

                if (gsd.AccessKeyId == "*azure")
                {
                    gsd.AccessKeyId = Utils.GetTallanorSetting("AzureAccessKey");
                    gsd.SecretKey = Utils.GetTallanorSetting("AzureSecret");
                    gsd.Bucket = Utils.GetTallanorSetting("AzureBucket");
                }

                user.StorageInfo StorageInfo = new user.StorageInfo();
                StorageInfo.GSD = gsd;

                CloudBlobContainer container = Service1.GetAzureContainer(StorageInfo);
                CloudBlob blob = container.GetBlobReference(Service1.GetRealPath(path.TrimStart('/'), StorageInfo));
                blob.UploadFromStream(context.Request.InputStream);

                context.Response.StatusCode = 200;
            }
            catch (Exception e)
            {
                try
                {
                    context.Response.StatusCode = 500;
                    context.Response.Write("Internal error:" + e.Message);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
