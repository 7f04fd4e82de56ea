using System.ServiceModel;

namespace Quota
{
    /// <summary>
    /// The quota service as 009 QuotaLib and the monitor (012) call it: liveness, and stored files
    /// looked up and dropped by their ETag and size.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IQuota
    {
        [OperationContract]
        string Start();

        [OperationContract]
        user.Result GetFullPathByEtagSize(string etag, long size);

        [OperationContract]
        user.Result DeleteByEtagSize(string etag, long size);
    }
}
