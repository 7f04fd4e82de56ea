/*
 * Declares the WCF operations of the user-management service, covering licenses, storage quotas,
 * change reports, shares and their access lists, logins, metadata, storage entries, user accounts,
 * peer shares and apps. WCF exposes only methods marked [OperationContract]. Each name, parameter
 * list and return type here is part of the wire contract, so renaming or reordering them breaks
 * existing clients. Several operations come in pairs whose Json-prefixed member takes the same
 * parameters as the plain one.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

using user;

namespace WcfWebService
{
    /// <summary>
    /// The user-management service's contract: one operation for each web method of Service1,
    /// whose UriTemplates stand on the class methods.
    /// </summary>
    [ServiceContract]
    public interface IUserMgmt
    {
        /// <summary>
        /// The license operations take the caller's Token and a DomainUser explicitly, while
        /// DisableLicense further down takes a Token but no DomainUser.
        /// </summary>
        [OperationContract]
        Result AddLicense(string Token, string DomainUser, string License);

        [OperationContract]
        Result DeleteLicense(string Token, string DomainUser, string License);

        [OperationContract]
        MetaResult EnumLicense(string Token, string DomainUser);

        [OperationContract]
        QuotaResult GetStorageQuota(string DomainUser);

        [OperationContract]
        Result SetStorageQuota(string DomainUser, Int64 Quota);

        /// <summary>
        /// ReportChange takes the old and the new size as separate Int64 values rather than one
        /// difference, and it answers with a QuotaResult, as GetStorageQuota does.
        /// </summary>
        [OperationContract]
        QuotaResult ReportChange(bool AddOrDelete, string path, Int64 OldSize, Int64 NewSize);

        /// <summary>
        /// Although it returns void, ReportDirChange is not marked IsOneWay, so WCF still sends a
        /// reply and the caller waits for it.
        /// </summary>
        [OperationContract]
        void ReportDirChange(string path);

        [OperationContract]
        Result DisableLicense(string Token, string License);

        /// <summary>
        /// The share and ACL operations from here to EnumShareACL identify shares and users by
        /// Guid, while the Peer operations further down mostly use path and email strings.
        /// </summary>
        [OperationContract]
        Result AddShare(string Name, string DirLocation, bool WillExpire, Int64 Minutes);

        [OperationContract]
        Result RemoveShare(Guid ShareGuid);

        [OperationContract]
        ShareResult EnumPublishedShare();

        [OperationContract]
        Result AddShareACL(Guid UserGuid, Guid ShareGuid, bool AllowDeny, bool CanRead, bool CanWrite);

        [OperationContract]
        Result RemoveShareACL(Guid UserGuid, Guid ShareGuid);

        [OperationContract]
        ACLResult EnumShareACL(Guid Uid, bool ByShare, bool ByUser);

        [OperationContract]
        ShareForSysResult SysEnumShareForUser(Guid UserGuid);

        [OperationContract]
        ShareForUserResult EnumShareForUser();

        [OperationContract]
        string Echo(string value);

        [OperationContract]
        string HelloWorld();

        [OperationContract]
        Result WebLogout();

        [OperationContract]
        LoginResult GetUserById(Guid UserId);

        /// <summary>
        /// WebLogin and JsonLogin have the same parameters and return type, and their names must
        /// stay distinct because WCF rejects two operations with the same name in one contract.
        /// </summary>
        [OperationContract]
        LoginResult WebLogin(string username, string password);

        [OperationContract]
        LoginResult JsonLogin(string username, string password);

        [OperationContract]
        Result PutMeta(string DomainUser, string Name, string Value, string Tag);

        [OperationContract]
        MetaResult GetMeta(string DomainUser, string Name, string Tag);

        [OperationContract]
        Result SetAccountInfo(string AcctInfo);

        [OperationContract]
        MetaResult GetAccountInfo(string DomainUser);

        [OperationContract]
        Result DeleteMeta(string DomainUser, string Name, string Tag, string Value);

        [OperationContract]
        Result RegisterAdminUser(string FirstName, string LastName, string Email, string Password, string Organization, string AcctInfo);

        [OperationContract]
        Result DeleteStorage(string Name);

        [OperationContract]
        Result JsonDeleteStorage(string Name);

        [OperationContract]
        QueryUserResult QueryUserInformation(Guid UserGuid);

        [OperationContract]
        QueryUserResult JsonQueryUserInformation(Guid UserGuid);

        /// <summary>
        /// CreateUserEx takes CreateUser's parameters in the same order, followed by a trailing
        /// Desc.
        /// </summary>
        [OperationContract]
        Result CreateUserEx(string FirstName, string LastName, string Email, string Password, bool IsAdmin, bool CreateHomeDir, string AcctInfo, string Desc);

        [OperationContract]
        Result CreateUser(string FirstName, string LastName, string Email, string Password, bool IsAdmin, bool CreateHomeDir, string AcctInfo);

        [OperationContract]
        Result DeleteUser(string Email, bool Delete);

        [OperationContract]
        EnumUserResult SysEnumUser(string Pattern);

        [OperationContract]
        EnumUserResult EnumUser(bool NoRoot, string Pattern);

        [OperationContract]
        Result RemoveStorage(string Name);

        [OperationContract]
        Result AddStorage(string Name, string Value);

        [OperationContract]
        Result UserResetPassword(string Username, string NewPassword);

        [OperationContract]
        Result UserGetChangePasswordToken(string Username);

        [OperationContract]
        Result UserChangePassword(string OldPassword, string NewPassword);

        [OperationContract]
        Result UserChangeEmail(Guid UserId, string Email);

        [OperationContract]
        Result UserChangeName(Guid UserId, string FirstName, string LastName);

        [OperationContract]
        string HelloWorldPeer();

        /// <summary>
        /// The Peer share calls carry fields the plain ones lack. PeerAddShare takes IsDir, Memo,
        /// Password and FileSize and returns a GuidResult. PeerAddShareACL adds CanDelete, Password
        /// and ExpireMinutes but has no AllowDeny flag.
        /// </summary>
        [OperationContract]
        GuidResult PeerAddShare(string Name, string PathLocation, bool IsDir, string Memo, string Password, bool WillExpire, Int64 Minutes, Int64 FileSize);

        [OperationContract]
        Result PeerRemoveShare(string PathLocation);

        [OperationContract]
        PeerShareResult PeerEnumPublishedShare();

        [OperationContract]
        Result PeerAddShareACL(string UserEmail, Guid ShareGuid, bool CanRead, bool CanWrite, bool CanDelete, string Password, Int64 ExpireMinutes);

        [OperationContract]
        Result PeerRemoveShareACL(Guid ShareUid, string UserEmail);

        [OperationContract]
        PeerACLResult PeerEnumShareACL(string PathLocation);

        [OperationContract]
        PeerReceivedResult PeerEnumShareReceived(string UserEmail);

        [OperationContract]
        LoginResult PeerGetToken(string Ticket, string UserEmail);

        /// <summary>
        /// EnumApps and EnumStorage return List&lt;AppNode&gt;, which WCF sends as an array by
        /// default, so clients generated from the service metadata get an array.
        /// </summary>
        [OperationContract]
        List<AppNode> EnumApps();

        [OperationContract]
        List<AppNode> EnumStorage();

        /// <summary>
        /// GetStorage takes its Guid parameter as a string, unlike the share operations that take
        /// System.Guid, so the serializer does not check its format.
        /// </summary>
        [OperationContract]
        AppNode GetStorage(string Guid);

        [OperationContract]
        MetaResult GetAppsByUser(string Token ,string DomainUser);

        [OperationContract]
        MetaResult GetStorageServiceByUser(string Token, string DomainUser);

        [OperationContract]
        MetaResult JsonGetStorageServiceByUser(string Token, string DomainUser);

        [OperationContract]
        Result SetAppsByUser(string Token, string DomainUser, Guid AppGuid, string AppName, bool AddOrDelete);
    }
}
