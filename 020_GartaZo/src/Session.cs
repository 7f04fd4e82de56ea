using System;
using System.Collections.Generic;

namespace GartaZo
{
    /// <summary>
    /// A logged-in account. Paths it takes are relative to the user's root (//appName/userName/)
    /// unless they start with "//"; folders, uploaders and downloaders it hands out share its login,
    /// which logs in again by itself when the service reports the session expired.
    /// </summary>
    public class Session
    {
        private AccountLogin accountLogin;

        /// <summary>
        /// The user whose root relative paths start from.
        /// </summary>
        protected string username;

        public AccountLogin AccountLogin { get { return this.accountLogin; } }

        internal Session(AccountLogin accountLogin)
        {
            this.accountLogin = accountLogin;
            this.username = accountLogin.Username;
        }

        /// <summary>
        /// Logs in at once. AccountLogin takes the application name before the password.
        /// </summary>
        public Session(string appKey, string userName, string password, string appName, string endpoint)
            : this(new AccountLogin(appKey, userName, appName, password, endpoint))
        {
            this.accountLogin.Login();
        }

        /// <summary>
        /// Logs in at once as a master account, which manages its child accounts and can act on
        /// their files (ImpersonateUser).
        /// </summary>
        public static MasterAccountSession LoginMasterAccount(string appKey, string userName, string password, string appName, string endpoint)
        {
            AccountLogin login = new AccountLogin(appKey, userName, appName, password, endpoint);
            login.Login();
            return new MasterAccountSession(login);
        }

        public string MakeAbsolutePath(string path)
        {
            return Utilities.MakeAbsolutePath(this.accountLogin.AppName, this.username, path);
        }

        public Folder GetRootFolder(int pageNumber, int pageSize, FolderSortCode folderSortCode, bool shouldSortDescending)
        {
            // The root path ends with '/', which the Folder code needs to find the account root.
            return GetFolder(Folder.ROOT_PATH, pageNumber, pageSize, folderSortCode, shouldSortDescending);
        }

        public Folder GetFolder(string path, int pageNumber, int pageSize, FolderSortCode folderSortCode, bool shouldSortDescending)
        {
            return Folder.ListFolder(this.accountLogin, MakeAbsolutePath(path), pageNumber, pageSize, folderSortCode, shouldSortDescending);
        }

        public void DeleteFolders(string[] folderPaths)
        {
            ExecuteForPaths(APICommands.DELETE_FOLDERS, "folderPath", folderPaths);
        }

        public void DeleteFiles(string[] filePaths)
        {
            ExecuteForPaths(APICommands.DELETE_FILES, "filePath", filePaths);
        }

        private void ExecuteForPaths(APICommand command, string key, string[] paths)
        {
            List<APIParam> parms = new List<APIParam>();
            foreach (string path in paths)
            {
                parms.Add(new APIParam(key, MakeAbsolutePath(path)));
            }
            Transport.ExecuteCommand(command, parms.ToArray(), this.accountLogin);
        }

        public FileDownloader GetFileDownloader()
        {
            return new FileDownloader(this.accountLogin);
        }

        public Uploader GetFileUploader(string destinationPath)
        {
            return new Uploader(this.accountLogin, MakeAbsolutePath(destinationPath));
        }

        /// <summary>
        /// Stamps the item with the current UTC time under the metadata key xgmodified, which
        /// listings return as LastModified.
        /// </summary>
        public void SetLastModified(string path)
        {
            APIParam[] parms = new APIParam[] {
                new APIParam("path", MakeAbsolutePath(path)),
                new APIParam("metadata", "xgmodified:" + DateTime.UtcNow.ToString("u"))
            };
            Transport.ExecuteCommand(APICommands.SET_METADATA, parms, this.accountLogin);
        }

        public BrasavexFileInfo GetFileInfo(string path)
        {
            return Utilities.GetPathInfo(this.accountLogin, MakeAbsolutePath(path));
        }

        public virtual HostedItem[] ListHostedItems(int pageNumber, int pageSize)
        {
            return HostedItem.ListHostedItems(this.accountLogin, pageNumber, pageSize);
        }
    }
}
