/*
 * Declares the WCF service contract, with sessions disallowed, which adds a second hello call and
 * a signup operation to IStorageService.
 */
using System;
using user;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization.Json;

namespace VelteZo
{
    //WCF syntax 
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    
    public interface IVelteZo : IStorageService
    {
        [OperationContract]
        string HelloWorld2();

        [OperationContract]
        Result SignupService(String DomainUser, String Descriptor, String WcfEndPoint);
    }
}
