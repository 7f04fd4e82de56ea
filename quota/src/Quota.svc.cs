using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Web;

namespace Quota
{
    /// <summary>
    /// Keeps one stored file per ETag and size (table dbo."xaf_FileEtags", 001_user/user.sql), so that
    /// a storage service can copy it server-side instead of taking the same upload again.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service1 : IQuota
    {
        [WebGet(UriTemplate = "start")]
        public string Start()
        {
            return "started";
        }

        /// <summary>
        /// Answers the key of the file stored earlier with this ETag and size in Context. When there is
        /// none, the destination key (x-glad-altpath) is the file about to be stored: it is recorded.
        /// </summary>
        [WebGet(UriTemplate = "fullpath?etag={etag}&size={size}", BodyStyle = WebMessageBodyStyle.WrappedResponse)]
        public user.Result GetFullPathByEtagSize(string etag, long size)
        {
            user.Result result = new user.Result();
            string found = user.DB.Scalar(@"SELECT ""FullPath"" FROM dbo.""xaf_FileEtags"" WHERE ""ETag"" = @p0 AND ""Size"" = @p1", etag, size) as string;
            if (found != null)
            {
                result.Success = true;
                result.Context = found;
                return result;
            }

            string destination = HttpUtility.UrlDecode(WebOperationContext.Current.IncomingRequest.Headers["x-glad-altpath"]);
            if (string.IsNullOrEmpty(destination) == false)
                user.DB.Scalar(@"INSERT INTO dbo.""xaf_FileEtags"" (""ETag"", ""Size"", ""FullPath"") VALUES (@p0, @p1, @p2) ON CONFLICT DO NOTHING", etag, size, destination);
            result.Success = false;
            result.Reason = user.FAILED_REASON.NOT_FOUND.ToString("f");
            return result;
        }

        /// <summary>
        /// Drops the record of this ETag and size (its stored copy is gone).
        /// </summary>
        [WebGet(UriTemplate = "delete?etag={etag}&size={size}", BodyStyle = WebMessageBodyStyle.WrappedResponse)]
        public user.Result DeleteByEtagSize(string etag, long size)
        {
            user.Result result = new user.Result();
            result.Success = user.DB.Scalar(@"DELETE FROM dbo.""xaf_FileEtags"" WHERE ""ETag"" = @p0 AND ""Size"" = @p1 RETURNING 1", etag, size) != null;
            if (result.Success == false)
                result.Reason = user.FAILED_REASON.NOT_FOUND.ToString("f");
            return result;
        }
    }
}
