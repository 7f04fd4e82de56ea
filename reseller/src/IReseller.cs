using System.ServiceModel;

namespace Reseller
{
    /// <summary>
    /// The reseller service as 009 WcfClientLibReseller calls it: a reseller signs in, sells tenants
    /// and manages the tenants it sold (each call after login carries its x-glad-rtoken).
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IReseller
    {
        [OperationContract]
        user.PartnerLoginResult Login(string username, string password);

        [OperationContract]
        user.Result SellToUser(string Company, string FirstName, string LastName, string Email, int UserPlan, int StoragePlan, string Edition,
            string Memo, string Password, string StorageConfig);

        [OperationContract]
        user.ResellerSaleListResult EnumSellToUsers(bool FilterActive, bool Active, bool FilterExpireDate, string BeforeExpireDate);

        [OperationContract]
        user.Result AddAccountInfo(string Email, string AccountInfo);

        [OperationContract]
        user.Result UpdateStorageConfig(string Email, string StorageConfig);

        [OperationContract]
        user.Result Terminate(string Email);

        [OperationContract]
        user.Result ResumeTenant(string Email);

        [OperationContract]
        user.Result SuspendTenant(string Email);

        [OperationContract]
        user.Result ChangePlan(string Email, int UserPlan, int StoragePlan);

        [OperationContract]
        user.MetaResult GetAccountInfo(string Email);
    }
}
