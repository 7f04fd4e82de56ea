using System.ServiceModel;
using System.ServiceModel.Channels;

using System.Xml.Serialization;

namespace user
{
    public enum ProductEdition { star,prof,prem,team};
    public enum FileSysOperationType { updatedescription, addcomment, createdir, updatefile, deletefile, deletefolder, renamefile, renamefolder,deleteuser };

    /// <summary>
    /// Callers may store or send these as integers, so new codes belong just before SUCCESS and
    /// existing ones must keep their order.
    /// </summary>
    public enum FAILED_REASON
    {
        TOKEN_NULL,
        INFO_NULL,
        USERID_NULL,
        DIR_ALREADY_EXIST,
        SAME_NAME_FILE_EXIST,
        FOLDER_NOT_EMPTY ,
        STORAGE_ACCT_ALREADY_EXIST ,
        STORAGE_ACCT_NEW_FAILED ,
        STORAGE_ACCT_NO_ACCT,
        AUTH_FAILED ,
        SHARE_ALREADY_EXIST ,
        SHARE_DOESNT_EXIST,
        NOT_SAME_DOMAIN ,
        ACCESS_DENIED ,
        ACCESS_DENIED_READ ,
        ACCESS_DENIED_WRITE ,
        ACCESS_DENIED_DELETE ,
        NOT_FOUND,  
        PUT_NAMEDVALUE_FAILED,
        FIRSTNAME_REQUIRED ,
        LASTNAME_REQUIRED ,
        EMAIL_REQUIRED ,
        PASSWORD_REQUIRED ,
        STORAGE_NULL ,
        DOMAIN_NULL ,
        ENDPOINT_NULL ,
        PATTERN_TOO_GENERIC ,
        NAME_ALREADY_EXIST ,
        INVALID_TOKEN ,	
        INVALID_TOKEN_EXPIRED ,
        REACH_USER_PLAN_FULLCOUNT ,
        USER_PLAN_NOT_FOUND ,
        TOO_MANY_FILES ,
        CANT_DELETE_PUBLIC_FOLDER,
        CANT_RENAME_PUBLIC_FOLDER,
        PAYMENT_PROFILE_NOT_ACTIVE ,
        EMAIL_ALREADY_EXIST ,
        CANT_DELETE_SYSTEM_FOLDER,
        CANT_RENAME_SPECIAL_FOLDER,
        UNKNOWN_REASON ,
        DESTINATION_NOT_AVAIL,
        NEED_PROXY_FOR_ME ,
        INVALID_PATH,
        MISSING_ACCESS_POINT ,	

        CANT_DELETE_SPECIAL_SYS_FOLDER,
        CANT_SHARE_TO_YOURSELF ,

        CANT_ACCESS_SHARE_FOLDER_WITHOUT_AUTHENTICATION ,
        GUEST_USER_WRITE_ACCESS_DENIED, 

        THIS_DIR_IS_READ_ONLY ,
        EXCEED_QUOTA,	
        CANT_TEAMFOLDER_A_SHARED_ITEM,
        CANT_SHARE_A_SHARED_ITEM ,
        TEAM_USER_PLAN_NEEDTO_GREATER_3 ,
        ACCESS_DENIED_SUSPENDED,
        ACCESS_DENIED_DELETED,
        NEED_CLIENT_SUPPOT,
        CONTINUE_NEEDED,
        OPERATION_NOT_ALLOWED,
        OPERATION_NOT_ALLOWED_AS_TEAM_FOLDER,
        OPERATION_NOT_ALLOWED_AS_SHARE_FOLDER,
        USER_NOT_FOUND,
        STORAGE_CONFIG_NOT_COMPLETED,
        NEXT_AUTHENTICATOR,
        /// <summary>
        /// SUCCESS is last, so it has the highest value rather than zero; a default-initialized
        /// value reads as TOKEN_NULL, not success.
        /// </summary>
        SUCCESS


    };

    /// <summary>
    /// Tells an upload or download client which step to take next; failed is zero and so is the
    /// default.
    /// </summary>
    public enum NEXT_STEP {failed, formupload, alternateurl, buildrequest, putformupload, sameetagcopydone};

    /// <summary>
    /// FullScanStartOnce is listed after Sleeping, so its numeric value is 3 even though it names a
    /// scan.
    /// </summary>
    public enum CurrentStage { FolderScan, FullScan, Sleeping, FullScanStartOnce };

    
}
