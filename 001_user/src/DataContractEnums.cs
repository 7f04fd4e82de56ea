/*
 * Defines the enumerations that service results and operations share: product editions, kinds of
 * file-system operation, failure reasons, next upload steps and scan stages. Every enum uses
 * implicit numbering, so each member's integer is its position in the declaration, and the aliases
 * and near-duplicate names depend on those integers. Code that stores, sends or compares these
 * values as integers relies on the order staying fixed.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using System.Xml.Serialization;

namespace user
{
    /// <summary>
    /// Names are case-sensitive and each one is a separate value, so FREE (8) and Free (9) are not
    /// equal. star is 0, so it is the default.
    /// </summary>
    public enum ProductEdition { star,prof,prem,team, Basic, Business, Commercial, ENTERPRISE_COMPACT, FREE, Free, GCLOUD, Personal, Premium, Pro, Standard };
    /// <summary>
    /// The lowercase names run from updatedescription (0) to deleteuser (8), and the uppercase
    /// names follow from ACCESSFILE (9) to UPLOAD_FILE (26). Similar pairs are therefore different
    /// values: deletefile is 4 but DELETE_FILE is 13.
    /// </summary>
    public enum FileSysOperationType { updatedescription, addcomment, createdir, updatefile, deletefile, deletefolder, renamefile, renamefolder,deleteuser,
        ACCESSFILE, ADD_COMMENT, COPY_FILE_FOLDER, CREATE_FOLDER, DELETE_FILE, DELETE_FOLDER, EVENT_DEVICE_WIPE, FSOP_READ, MOVE_FILE, MOVE_FILE_FOLDER, PURGED_DELETED_FILE, PURGE_DELETED_FOLDER, PURGE_DETECTED_FOLDER, PURGE_PREVIOUS_FILE_VERSION, RENAME, SET_PERM, UPLOAD_DESCRIPTION, UPLOAD_FILE,
        // The namespace service's (019) names for the values above.
        ChangeDescription = updatedescription, Comment = addcomment, MkDir = createdir, Update = updatefile, UPLOAD = updatefile, DeleteFile = deletefile,
        /// <summary>
        /// These aliases add no new values. Update, UPLOAD and updatefile are all 3, so an equality
        /// test treats them as one, Enum.Parse on any of these names returns 3, and ToString on 3
        /// may print any of the three names.
        /// </summary>
        DeleteDirectory = deletefolder, RenameFile = renamefile, RenameDirectory = renamefolder, FSOP_REMOVE = deleteuser };

    /// <summary>
    /// Callers may store or send these as integers, so new codes go after SUCCESS and existing
    /// ones keep their order and values.
    /// </summary>
    public enum FAILED_REASON
    {
        /// <summary>
        /// Values count up by one per member from TOKEN_NULL at 0, and the blank lines add nothing.
        /// MISSING_ACCESS_POINT is 43 and NEXT_AUTHENTICATOR is 62, which puts SUCCESS at 63.
        /// </summary>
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
        /// SUCCESS is not zero: a default-initialized value reads as TOKEN_NULL, not success.
        /// </summary>
        SUCCESS,

        // Names the other parts use, after SUCCESS so that every existing value stays.
        ADD_FILE_QUOTA_EXCEEDED, ALREADY_EXIST, AWS_ERROR, AccessKeyInvalid, AuthNotAvailableFromClient,
        /// <summary>
        /// These names continue from ADD_FILE_QUOTA_EXCEEDED at 64, so any test for failure must be
        /// written as != SUCCESS and not as &lt; SUCCESS. Many of them are separate values with
        /// overlapping meanings, such as FOLDER_NOT_EMPTY (5), DIR_NOT_EMPTY, FOLDER_NOTEMPTY and
        /// dirNotempty, so a caller must compare against the exact member that the producer
        /// returns.
        /// </summary>
        BROWSER_DECLINE, BROWSER_NOTSUPPORTED, CANT_CREATE_FOLDER, CONNECT_TO_BUCKET_FAILED,
        CREATE_USER_ACCOUNT_ALREADY_EXIST, CREDENTIALS_MISSING, CURRENT_HOME_FOLDER_REMOVE,
        DELETE_TOO_MANY_FILE, DIR_NOT_EMPTY, DOWNLOAD_NOAUTH, DirAlreadyExist, DirHaveSubDirs, DirNotExist,
        DirPathNotExist, EMPTY_SHARE_TICKET, EMPTY_USER_SESSION, ERR_INVALID_SESSION, FAILED_ADDHOMEACLFAILED,
        FAILED_CANNOTACCESSSHARE, FAILED_DOMAINNOTFOUND, FAILED_DONOTMATCH, FAILED_ENDPOINTEMPTY,
        FAILED_EXISTSHARENAME, FAILED_EXISTSHAREWITHOTHERUSER, FAILED_INVALIDINPUT, FAILED_NOEMAIL,
        FAILED_NOFIRSTNAME, FAILED_NOLASTNAME, FAILED_NOPASSWORD, FAILED_NOTFOUNDSTORAGESERVICE,
        FAILED_NOTOWNERASUSER, FAILED_NOUSERPLAN, FAILED_SHAREFOLDERNOTALLOWED, FAILED_STORAGENAMEEXISTS,
        FAILED_SYSINVALID, FAILED_UNSUBPATTERN, FAILED_USERNOTEXIST, FAILED_USERQUOTAEXCEEDED, FAILED_USRNF,
        FILE_EXIST, FILE_NOT_EXIST, FILE_NOT_FOUND, FILE_PERMISION_DENIED, FOLDER_NOTEMPTY,
        FOLDER_STRUCTURE_NOT_SUPPORTED, FeatureNotImplementedForBrowser, GoogleDrive, HTML4BrowserUnsupported,
        HTML4_SESSION_NOT_SUPPORTED, INFO_MISSING, INVALID_CALL, INVALID_SYSTOKEN, Invalid, InvalidCredentials,
        InvalidPassword, LICENSE_EXCEEDED, MISSING_STORAGE_INFORMATION, MOVE_FOLDER_FAILED_TOO_MANY,
        NOT_AUTHORIZED, NOT_ENOUGH_STORAGE, NO_REASON, NO_SHARE_TICKET, OBJECT_ALREADY_EXIST, OVERCAPACITY,
        RENAME_FOLDER_FAILED_NOT_EMPTY, REQUEST_STEP_NOT_SUPPORTED, RMDIR_NOT_EMPTY, RenameNameAlreadyExist,
        SERVICE_NOT_AUTHORIZED, SERVICE_REQUEST_FAILED_TOO_MANY_FILES, SHARE_NOT_IN_ACL, SYSTEMTOKEN_INVALID,
        TARGET_ALREADY_EXIST, TARGET_DIRECTORY_NOT_FOUND, TOO_MANY_ITEMS, allow_is_exceeded,
        bad_store_config, delete_items_allow_is_exceeded, dirExist, dirFileExist, dirNotempty, dirTooBig,
        dir_exist, file_exist, systemToken, system_token_wrong, toldNotempty, too_many_items, unempty_folder,
        unsupportedReadmode
    };

    /// <summary>
    /// failed is 0, so an unset NEXT_STEP reads as failed and not as any upload method.
    /// </summary>
    public enum NEXT_STEP {failed, formupload, alternateurl, buildrequest, putformupload, sameetagcopydone,
        DirectUploadWAZ, HTTPPOST, HTTP_UPLOAD_FILE, KEYVALUE_UPLOAD, MULTIPART, POST_TO_URL, PUT_TO_URL, UploadNextStep, WEBDAV, direct, nothing, sendbackwithheader };

    /// <summary>
    /// FolderScan is 0, so it is the default stage.
    /// </summary>
    public enum CurrentStage { FolderScan, FullScan, Sleeping, FullScanStartOnce };

    
}
