/*
 * Declares a WCF service contract that extends IStorageService and groups its operations into
 * regions for raw calls, peer sharing and internal-domain calls. SessionMode.NotAllowed forbids
 * sessions, so no operation can rely on state kept from an earlier call on the same channel.
 * Context instead arrives as parameters such as paths, tokens, tickets, user ids or e-mails. Most
 * operations return a dedicated result type; HelloWorldPeer returns a String, EchoError a raw
 * Stream and InvalidateUserObjectCache nothing.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Activation;

using user;

namespace VelteZo
{
    /// <summary>
    /// Because sessions are disallowed, a binding that requires a session cannot host this
    /// contract.
    /// </summary>
    [ServiceContract(SessionMode = SessionMode.NotAllowed)]
    public interface INameSpace : IStorageService
    {
        #region Raw Methods
        /// <summary>
        /// Both sizes are Int64, so values beyond Int32.MaxValue can be passed.
        /// </summary>
        [OperationContract]
        QuotaResult ReportChange(Boolean AddOrDelete, string path, Int64 OldSize, Int64 NewSize);
        /// <summary>
        /// Same parameter list and result type as ReportChange; only the operation name differs.
        /// </summary>
        [OperationContract]
        QuotaResult JsonReportChange(Boolean AddOrDelete, string path, Int64 OldSize, Int64 NewSize);
        [OperationContract]
        Result ReportDirChange(string path);

        /// <summary>
        /// JsonLogin and XMLLogin share one signature and both return LoginResult.
        /// </summary>
        [OperationContract]
        LoginResult JsonLogin(String username, String password);
        [OperationContract]
        LoginResult XMLLogin(String username, String password);
        [OperationContract]
        Result JsonLogout();
        /// <summary>
        /// AddStorage and XMLAddStorage take the same name and value pair; RemoveStorage needs only
        /// the name.
        /// </summary>
        [OperationContract]
        Result AddStorage(string Name, string Value);
        [OperationContract]
        Result XMLAddStorage(string Name, string Value);
        [OperationContract]
        Result RemoveStorage(string Name);
        [OperationContract]
        QuotaResult GetStorageQuota(string DomainUser);
        /// <summary>
        /// Takes only the two Int64 figures, with no path or user parameter.
        /// </summary>
        [OperationContract]
        Result UpdateQuotaUsed(Int64 Quota, Int64 Used);
        
        [OperationContract]
        EchoResult EchoPath(string path, string folder);
        [OperationContract]
        QueryUserResult JsonQueryUserInformation(Guid UserGuid);
        [OperationContract]
        DownloadResult RedirectDownload(string path, string token);
        /// <summary>
        /// Returns a raw Stream instead of a result object, so the response body is whatever the
        /// implementation writes into it.
        /// </summary>
        [OperationContract]
        System.IO.Stream EchoError(string value);
        #endregion

        #region Raw Methods for Peer
        [OperationContract]
        String HelloWorldPeer();

        /// <summary>
        /// Returns a GuidResult, and PeerAddShareACL takes a Guid ShareGuid. WillExpire and Minutes
        /// are passed together, and FileSize is Int64.
        /// </summary>
        [OperationContract]
        GuidResult PeerAddShare(String Name, String PathLocation, Boolean IsDir, String Memo, 
                                           String Password, Boolean WillExpire, Int64 Minutes, Int64 FileSize);

        [OperationContract]
        PeerShareResult PeerEnumPublishedShare();

        /// <summary>
        /// Peer shares are removed by PathLocation, while PeerRemoveShareACL identifies the share
        /// by Guid and the grantee by e-mail.
        /// </summary>
        [OperationContract]
        Result PeerRemoveShare(String PathLocation);

        /// <summary>
        /// Unlike AddShareACL, which names the user by Guid and carries only read and write flags,
        /// this names the user by e-mail and adds delete, a password and an expiry in minutes.
        /// </summary>
        [OperationContract]
        Result PeerAddShareACL(String UserEmail, Guid ShareGuid, Boolean CanRead, Boolean CanWrite, Boolean CanDelete, String Password, Int64 ExpireMinutes);

        [OperationContract]
        Result PeerRemoveShareACL(Guid ShareUid, String UserEmail);

        [OperationContract]
        PeerACLResult PeerEnumShareACL(String PathLocation);

        [OperationContract]
        PeerReceivedResult PeerEnumShareReceived(String UserEmail);
        #endregion 

        #region Methods for Internal Domain
        /// <summary>
        /// Returns void, so the caller gets no outcome back; the per-user variant below returns a
        /// Result.
        /// </summary>
        [OperationContract]
        void InvalidateUserObjectCache();
        [OperationContract]
        Result InvalidateUserObjectCachebyUserId(Guid UserId);

        //#1.7# Signal Methods
        [OperationContract]
        Result UpdateDescription(String Path, String Desc);

        /// <summary>
        /// Permission travels as a String in both directions; GetFolderPermission returns a plain
        /// Result, so the value has to ride inside it.
        /// </summary>
        [OperationContract]
        Result SetFolderPermission(String Path, String Permission);
        [OperationContract]
        Result GetFolderPermission(String Path);

        /// <summary>
        /// The path-based subscribe and unsubscribe pair; the Json variants below take no
        /// parameters at all.
        /// </summary>
        [OperationContract]
        Result SubscribeToFolderChange(String Path);
        [OperationContract]
        Result UnSubscribeToFolderChange(String Path);

        //Simple version for folder share.
        [OperationContract]
        Result JsonSubscribeToFolderChange();
        /// <summary>
        /// Parameterless like its subscribe counterpart, so the caller's arguments do not choose a
        /// folder.
        /// </summary>
        [OperationContract]
        Result JsonUnSubscribeToFolderChange();

        [OperationContract]
        Result GetFolderSubscribeInfo(String Path);

        [OperationContract]
        Result AddComment(String Path, 
                          String User, 
                          String Comment);


        /// <summary>
        /// Locking records the holder's full name, e-mail and user id; UnLockFile needs only the
        /// path and user id, and WhoHasLockFile only the path.
        /// </summary>
        [OperationContract]
        Result LockFile(String Path, 
                        String FullName, 
                        String Email, 
                        String UserId);

        [OperationContract]
        Result WhoHasLockFile(String Path);

        [OperationContract]
        Result UnLockFile(String Path, String UserId);

        [OperationContract]
        Result LoadMetaFile(String Path);        

        [OperationContract]
        FileResolveResult ResolveFile(String Path);

        [OperationContract]
        EnumFileVersionResult GetVersionList(String Path);

        [OperationContract]
        Result RestoreFile(String Path);

        [OperationContract]
        TallanorFolderInfo GetFolderInfo(String Path);
        
        //Share
        [OperationContract]
        Result CanShare(String Path);

        /// <summary>
        /// The share calls below take a Guid ShareGuid, except EnumShareACL, which takes the share
        /// uid as a String.
        /// </summary>
        [OperationContract]
        ShareResult EnumPublishedShare();

        [OperationContract]
        ACLResult EnumShareACL(String ShareUid);

        /// <summary>
        /// Returns a GuidResult, while the ACL and removal calls below take a Guid ShareGuid.
        /// </summary>
        [OperationContract]
        GuidResult AddShare(String Name, String PathLocation);

        [OperationContract]
        Result AddShareACL(Guid UserGuid, Guid ShareGuid, Boolean CanRead, Boolean CanWrite);

        [OperationContract]
        Result RemoveShareACL(Guid UserGuid, Guid ShareGuid);

        [OperationContract]
        Result RemoveShare(Guid ShareGuid);
        
        [OperationContract]
        EnumUserResult EnumerateUsers();
        /// <summary>
        /// All ACLs arrive packed into one String, with an InstanceId alongside.
        /// </summary>
        [OperationContract]
        Result UpdateShareACLs(Guid ShareGuid, String ACLs, String InstanceId);
        /// <summary>
        /// GetDisplayName and GetDisplayNameXML take the same Guid and both return Result.
        /// </summary>
        [OperationContract]
        Result GetDisplayName(Guid UserId);
        [OperationContract]
        Result GetDisplayNameXML(Guid UserId);
        [OperationContract]
        GetVerListConfig GetVersionListConfig(String Path);
        [OperationContract]
        Result FireChangeNotification(String OpType, String Target, String Desc);
        [OperationContract]
        MetaResult GetGroupPolicy();
        [OperationContract]
        MetaResult GetGroupsForUser(Guid UserId);
        [OperationContract]
        FolderAclResult GetFolderAcl(String Path);
        [OperationContract]
        ShareForSysResult GetPublishedFolders(Guid UserId);
        [OperationContract]
        Result JsonMoveFile(String File);
        [OperationContract]
        Result JsonMoveFolderFiles(String Folder);

        [OperationContract]
        StoragePluginInfo GetStoragePluginInfo(String path);

        //1.4.1.  Support Methods for Web Application
        [OperationContract]Result GetRawWebAppTicket(String Uri);
        [OperationContract]
        Result GetRawTicket(String Uri);
        [OperationContract]
        Result GetTicketInfo(String Ticket);
        [OperationContract]
        Result LoadChangeLog(String LogName);

        [OperationContract]
        Result UserEmailChanged(Guid UserId, String NewEmail);


        //#1.7# sys notification
        [OperationContract]
        SysPollResult PollSysStatus();

        [OperationContract]
        PermResult GetFolderPermFlag(string Path);
        /// <summary>
        /// Exchanges a ticket string for the same LoginResult type that JsonLogin and XMLLogin
        /// return.
        /// </summary>
        [OperationContract]
        LoginResult GetLoginTokenFromTicket(String Ticket);

        //#1.7.1# Adding Support for Web Chatter
        [OperationContract]
        Result SendCloudEMail(String To, String Subject, String Content, Boolean IsHTML);
        /// <summary>
        /// Same shape as SendCloudEMail, except that IsHTML is a String here rather than a Boolean.
        /// </summary>
        [OperationContract]
        Result SendCloudEMailXML(String To, String Subject, String Content, String IsHTML);

        //#1.7.3# PCI Payment Support
        //Profile Part
        [OperationContract]
        Result IsProfileActive(String Profile);
        /// <summary>
        /// Card number, CVV2 and expiry date are plain String parameters; TryDays is the only
        /// numeric argument.
        /// </summary>
        [OperationContract]
        Result CreateEntRecurringProfile(String NameOnCard, String Email, 
                                         String Street, String State, String City, String Zip, String PhoneNo, String Country,
                                         String CardNo, String Cvv2, String ExpDate,
                                         Int32 TryDays);

        /// <summary>
        /// Takes the same contact and card fields as CreateEntRecurringProfile, but with two Double
        /// amounts in place of TryDays.
        /// </summary>
        [OperationContract]
        Result CreateGCERecurringProfile(String NameOnCard, String Email,
                                                String Street, String State, String City, String Zip, String PhoneNo, String Country,
                                                String CardNo, String Cvv2, String ExpDate,
                                                Double OptAmount, Double RecurringAmount);

        /// <summary>
        /// The amounts are Double, matching CreateGCERecurringProfile.
        /// </summary>
        [OperationContract]
        Result IncreaseRecurringAmount(String ProfileId, Double RecurringAmountChange, Double OptAmount);

        [OperationContract]
        TallanorGroupResult GetTallanorGroupById(String GroupId);

        [OperationContract]
        Result OnReceiveDomainChange(String DomainIds);
    
        [OperationContract]
        GCEPlanResult GetGCEPrice(String Ver);
        #endregion
    }
}
