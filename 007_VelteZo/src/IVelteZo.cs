/*
 * Defines a WCF service contract that adds two operations to those inherited from IStorageService.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace VelteZo
{
    /// <summary>
    /// NotAllowed means this contract never supports bindings that start sessions.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IVelteZo : IStorageService
    {
        [OperationContract]
        string HelloWorld2();

        [OperationContract]
        user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint);
    }
}
