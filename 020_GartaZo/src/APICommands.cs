/*
 * Defines a fixed catalogue of service commands. Each command is a static read-only APICommand
 * built from a relative handler path and a flag. The entries are grouped by path prefix:
 * authentication, IMFS file and folder operations, metadata and tags, sharing of hosted items,
 * accounting and child accounts, and media conversion. Code that refers to a field gets the path
 * defined here, so each path string is written in one place. Every entry passes false as the
 * second constructor argument.
 */
namespace GartaZo {
    /// <summary>
    /// Every member is static, so an instance of this struct holds no data and the fields are read
    /// through the type name. Static readonly fields are initialized once, before the type's first
    /// use, and cannot be reassigned afterwards.
    /// </summary>
    public struct APICommands {
        /// <summary>
        /// Login and logout sit under the Authentication prefix. The paths carry no scheme or host,
        /// only a prefix folder and a handler name ending in .ashx.
        /// </summary>
        public static readonly APICommand LOGIN = new APICommand( "Authentication/Login.ashx", false );
        public static readonly APICommand LOGOUT = new APICommand( "Authentication/Logout.ashx", false );

        /// <summary>
        /// The IMFS group holds paths named for folder and file operations: listing, creating,
        /// copying, moving, renaming and deleting. It also has lookups for download and upload
        /// nodes, links, storage nodes, search and path info.
        /// </summary>
        public static readonly APICommand LIST_FOLDER = new APICommand( "IMFS/ListFolder.ashx", false );
        public static readonly APICommand CREATE_FOLDERS = new APICommand( "IMFS/CreateFolders.ashx", false );
        public static readonly APICommand DELETE_FOLDERS = new APICommand( "IMFS/DeleteFolders.ashx", false );
        public static readonly APICommand COPY_FOLDERS = new APICommand( "IMFS/CopyFolders.ashx", false );
        public static readonly APICommand MOVE_FOLDERS = new APICommand( "IMFS/MoveFolders.ashx", false );
        public static readonly APICommand COPY_FILES = new APICommand( "IMFS/CopyFiles.ashx", false );
        public static readonly APICommand MOVE_FILES = new APICommand( "IMFS/MoveFiles.ashx", false );
        public static readonly APICommand RENAME_FOLDER = new APICommand( "IMFS/RenameFolder.ashx", false );
        public static readonly APICommand RENAME_FILE = new APICommand( "IMFS/RenameFile.ashx", false );
        public static readonly APICommand DELETE_FILES = new APICommand( "IMFS/DeleteFiles.ashx", false );
        /// <summary>
        /// GET_DOWNLOAD_NODES is plural while GET_UPLOAD_NODE is singular, matching the handler
        /// names in their strings.
        /// </summary>
        public static readonly APICommand GET_DOWNLOAD_NODES = new APICommand( "IMFS/GetDownloadNodes.ashx", false );
        public static readonly APICommand GET_UPLOAD_NODE = new APICommand( "IMFS/GetUploadNode.ashx", false );
        public static readonly APICommand SEARCH_FILE_SYSTEM = new APICommand( "IMFS/SearchFileSystem.ashx", false );
        public static readonly APICommand GET_DOWNLOAD_LINKS = new APICommand( "IMFS/GetDownloadLinks.ashx", false );
        public static readonly APICommand GET_STORAGE_NODE = new APICommand( "IMFS/GetStorageNode.ashx", false );
        /// <summary>
        /// The field name shortens the handler name GetStorageNodeExtended.ashx, so search by the
        /// path text as well as the field name when tracing it.
        /// </summary>
        public static readonly APICommand GET_STORAGE_NODE_EX = new APICommand( "IMFS/GetStorageNodeExtended.ashx", false );
        /// <summary>
        /// The field name SIDELOAD_URL differs from its handler name Sideload.ashx.
        /// </summary>
        public static readonly APICommand SIDELOAD_URL = new APICommand( "IMFS/Sideload.ashx", false );
        public static readonly APICommand GET_OPTIMAL_URLS = new APICommand( "IMFS/GetOptimalUrls.ashx", false );
        public static readonly APICommand GET_PATH_INFO = new APICommand( "IMFS/GetPathInfo.ashx", false );


        /// <summary>
        /// Metadata and tags each get the same five handlers: delete-all, delete, get, set and
        /// search.
        /// </summary>
        public static readonly APICommand DELETE_ALL_METADATA = new APICommand( "Metadata/DeleteAllMetadata.ashx", false );
        public static readonly APICommand DELETE_ALL_TAGS = new APICommand( "Metadata/DeleteAllTags.ashx", false );
        public static readonly APICommand DELETE_METADATA = new APICommand( "Metadata/DeleteMetadata.ashx", false );
        public static readonly APICommand DELETE_TAGS = new APICommand( "Metadata/DeleteTags.ashx", false );
        public static readonly APICommand GET_METADATA = new APICommand( "Metadata/GetMetadata.ashx", false );
        public static readonly APICommand GET_TAGS = new APICommand( "Metadata/GetTags.ashx", false );
        public static readonly APICommand SET_METADATA = new APICommand( "Metadata/SetMetadata.ashx", false );
        public static readonly APICommand SET_TAGS = new APICommand( "Metadata/SetTags.ashx", false );
        public static readonly APICommand SEARCH_METADATA = new APICommand( "Metadata/SearchMetadata.ashx", false );
        public static readonly APICommand SEARCH_TAGS = new APICommand( "Metadata/SearchTags.ashx", false );


        /// <summary>
        /// The Sharing group covers hosted items: create, remove and list.
        /// </summary>
        public static readonly APICommand CREATE_HOSTED_ITEM = new APICommand( "Sharing/CreateHostedItem.ashx", false );
        public static readonly APICommand REMOVE_HOSTED_ITEM = new APICommand( "Sharing/RemoveHostedItem.ashx", false );
        public static readonly APICommand LIST_HOSTED_ITEMS = new APICommand( "Sharing/ListHostedItems.ashx", false );


        /// <summary>
        /// Child accounts have create, delete and list. Account info, notes and limits each have a
        /// get and a set, usage has only a get, and password has only a set.
        /// </summary>
        public static readonly APICommand CREATE_CHILD_ACCOUNT = new APICommand( "Accounting/CreateChildAccount.ashx", false );
        public static readonly APICommand DELETE_CHILD_ACCOUNT = new APICommand( "Accounting/DeleteChildAccount.ashx", false );
        public static readonly APICommand GET_ACCOUNT_INFO = new APICommand( "Accounting/GetAccountInfo.ashx", false );
        public static readonly APICommand GET_ACCOUNT_NOTES = new APICommand( "Accounting/GetAccountNotes.ashx", false );
        public static readonly APICommand GET_ACCOUNT_LIMITS = new APICommand( "Accounting/GetAccountLimits.ashx", false );
        public static readonly APICommand GET_ACCOUNT_USAGE = new APICommand( "Accounting/GetAccountUsage.ashx", false );
        public static readonly APICommand SET_ACCOUNT_INFO = new APICommand( "Accounting/SetAccountInfo.ashx", false );
        public static readonly APICommand SET_ACCOUNT_LIMITS = new APICommand( "Accounting/SetAccountLimits.ashx", false);
        public static readonly APICommand SET_ACCOUNT_NOTES = new APICommand( "Accounting/SetAccountNotes.ashx", false );
        public static readonly APICommand SET_ACCOUNT_PASSWORD = new APICommand( "Accounting/SetAccountPassword.ashx", false );
        public static readonly APICommand LIST_CHILD_ACCOUNTS = new APICommand( "Accounting/ListChildAccounts.ashx", false );

        /// <summary>
        /// Image, Audio and Video each have their own prefix. Audio and Video both use a handler
        /// named Transcode.ashx, so only the prefix tells them apart.
        /// </summary>
        public static readonly APICommand IMAGE_RESIZE = new APICommand( "Image/Resize.ashx", false );
        public static readonly APICommand IMAGE_ROTATE_FLIP = new APICommand( "Image/RotateFlip.ashx", false );
        public static readonly APICommand AUDIO_TRANSCODE = new APICommand( "Audio/Transcode.ashx", false );
        public static readonly APICommand VIDEO_TRANSCODE = new APICommand( "Video/Transcode.ashx", false );
    }
}
