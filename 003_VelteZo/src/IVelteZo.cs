/*
 * WCF service contract extending IStorageService2 with two more operations.
 */
using System.ServiceModel;
using user;

namespace VelteZo
{
    /// <summary>
    /// NotAllowed makes WCF reject bindings that establish sessions for this contract.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface IVelteZo: IStorageService2
    {
        [OperationContract]
        string HelloWorld2();

        [OperationContract]
        user.Result SignupService(string DomainUser, string Descriptor, string WcfEndPoint);
    }
}
