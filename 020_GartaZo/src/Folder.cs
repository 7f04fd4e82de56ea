using System;
using System.Collections.Generic;
using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// A storage folder. Its Files and Folders lists hold at most one page of children at a time,
    /// and the counts below are -1 until a listing or folder entry supplies them.
    /// </summary>
    public class Folder : ItemBase
    {
        public static readonly string ROOT_PATH = "/";

        List<Folder> folders = null;
        List<File> files = null;
        int pageFileCount = -1;
        int pageFolderCount = -1;
        /// <summary>
        /// The totals are refreshed by LoadChildren. The page counts are set only by the
        /// constructor that takes a full listing.
        /// </summary>
        int totalFileCount = -1;
        int totalFolderCount = -1;
        bool wereChildrenLoaded = false;

        /// <summary>
        /// Returns this Folder's files.  LoadChildren must be called first.
        /// </summary>
        public List<File> Files
        {
            get
            {
                // Throws instead of returning an empty list, so a folder with no children can be
                // told apart from one whose children were never fetched.
                if (!wereChildrenLoaded)
                {
                    throw new SDKException("The children were not loaded.");
                }

                return files;
            }
        }

        /// <summary>
        /// Returns this Folder's folders.  LoadChildren must be called first.
        /// </summary>
        public List<Folder> Folders
        {
            get
            {
                if (!wereChildrenLoaded)
                {
                    throw new SDKException("The children were not loaded.");
                }

                return folders;
            }
        }

        public int PageFileCount
        {
            get
            {
                return pageFileCount;
            }
        }

        public int PageFolderCount
        {
            get
            {
                return pageFolderCount;
            }
        }

        public int TotalFileCount
        {
            get
            {
                return totalFileCount;
            }
        }

        public int TotalFolderCount
        {
            get
            {
                return totalFolderCount;
            }
        }

        /// <summary>
        /// Builds a folder from a full listing, so its children count as loaded.
        /// </summary>
        internal Folder(AccountLogin accountLogin, FSFolderList folderList, FSItemAttributes attributes)
            : base(accountLogin, attributes)
        {
            pageFileCount = folderList.PageFileCount;
            pageFolderCount = folderList.PageFolderCount;
            totalFileCount = folderList.TotalFileCount;
            totalFolderCount = folderList.TotalFolderCount;
            folders = new List<Folder>();
            files = new List<File>();
            foreach (FSFolderAttributes folder in folderList.Folder)
            {
                folders.Add(new Folder(accountLogin, folder));
            }
            foreach (FSFileAttributes file in folderList.File)
            {
                files.Add(new File(accountLogin, file));
            }
            wereChildrenLoaded = true;
        }

        /// <summary>
        /// Builds a child entry from a listing. The page counts stay -1 and the children are not
        /// loaded, but the lists must exist because LoadChildren clears them.
        /// </summary>
        internal Folder(AccountLogin accountLogin, FSFolderAttributes folder)
            : base(accountLogin, folder)
        {
            totalFileCount = folder.FileCount;
            totalFolderCount = folder.FolderCount;
            folders = new List<Folder>();
            files = new List<File>();
        }

        internal Folder(AccountLogin accountLogin, string pathRoot, SearchItem searchItem)
            : base(accountLogin, pathRoot, searchItem)
        {
            // LoadChildren calls Clear on these lists, so they must not be null here.
            folders = new List<Folder>();
            files = new List<File>();
            // A page size of 1 keeps this request small. It runs only to fill the total counts
            // from the service.
            LoadChildren(1, 1, FolderSortCode.Name, false);
            // Throws away the single child just loaded, so Files and Folders still demand an
            // explicit LoadChildren call.
            folders = new List<Folder>();
            files = new List<File>();
            wereChildrenLoaded = false;
        }

        /// <summary>
        /// The path must not be empty, or the last-character check throws. For example,
        /// "/docs/reports/" becomes "/docs/reports", which gives the name "reports". For "/" the
        /// name is an empty string.
        /// </summary>
        internal static Folder ListFolder(AccountLogin accountLogin, string path, int pageNumber, int pageSize, FolderSortCode folderSortCode, bool shouldSortDescending)
        {
            Folder folder = null;

            FSFolderList folderList = GetFolderList(accountLogin, path, pageNumber, pageSize, folderSortCode, shouldSortDescending);
            string name = string.Empty;
            string pathRoot = string.Empty;
            if (path[path.Length - 1] == '/')
            {
                pathRoot = path.Substring(0, path.Length - 1);
            }
            else
            {
                pathRoot = path;
            }
            int indexOfUltimateForwardSlash = pathRoot.LastIndexOf("/");
            name = pathRoot.Substring(indexOfUltimateForwardSlash + 1);

            // The attributes keep the path exactly as given, including any trailing slash.
            FSItemAttributes attributes = new FSItemAttributes(name, path);

            if (folderList != null)
            {
                folder = new Folder(accountLogin, folderList, attributes);
            }

            return folder;
        }

        private static FSFolderList GetFolderList(AccountLogin accountLogin, string path, int pageNumber,
                                int pageSize, FolderSortCode folderSortCode, bool shouldSortDescending)
        {
            // The enum is sent by member name, such as "Name". The bool is sent as "True" or
            // "False".
            APIParam[] listParams = new APIParam[]{
                new APIParam("folderPath", path),
                new APIParam("pageNumber", pageNumber.ToString()),
                new APIParam("pageSize", pageSize.ToString()),
                new APIParam("sortCode", folderSortCode.ToString()),
                new APIParam("sortDescending", shouldSortDescending.ToString())
            };

            XmlDocument folderXml = Transport.ExecuteCommand(APICommands.LIST_FOLDER, listParams, accountLogin);

            return new FSFolderList(folderXml);
        }

        /// <summary>
        /// Retrieves the files and folders for this folder.
        /// </summary>
        /// <param name="pageNumber">The current page of items to view.</param>
        /// <param name="pageSize">The number of results to include per page of data.</param>
        /// <param name="folderSortCode">The property by which to sort the results.</param>
        /// <param name="shouldSortDescending">Whether to sort the results in descending order.</param>
        public void LoadChildren(int pageNumber, int pageSize, FolderSortCode folderSortCode, bool shouldSortDescending)
        {
            // The lists are cleared before the request, so a failing request leaves them empty
            // while wereChildrenLoaded keeps its earlier value.
            folders.Clear();
            files.Clear();

            FSFolderList folderList = GetFolderList(accountLogin, Path, pageNumber, 
                                pageSize, folderSortCode, shouldSortDescending);

            totalFileCount = folderList.TotalFileCount;
            totalFolderCount = folderList.TotalFolderCount;

            foreach (FSFolderAttributes folder in folderList.Folder)
            {
                folders.Add(new Folder(accountLogin, folder));
            }
            foreach (FSFileAttributes file in folderList.File)
            {
                files.Add(new File(accountLogin, file));
            }

            wereChildrenLoaded = true;
        }

        /// <summary>
        /// Creates one or more new child folders within this folder.
        /// </summary>
        /// <param name="newFolderNames">Array of the new folders' names.</param>
        public void CreateFolders(string[] newFolderNames)
        {
            List<APIParam> paramList = new List<APIParam>();
            // Every new folder goes into one command, with one folderPath parameter per name. An
            // empty array still sends the command with no parameters.
            foreach (string folderName in newFolderNames)
            {
                string folderPath = pathRoot + folderName;
                paramList.Add(new APIParam("folderPath", folderPath));
            }

            Transport.ExecuteCommand(APICommands.CREATE_FOLDERS, paramList.ToArray(), accountLogin);
        }

        /// <summary>
        /// Copies one or more folders to this folder.
        /// </summary>
        /// <param name="foldersToCopy">List of Folders to copy.</param>
        public void CopyFolders(List<Folder> foldersToCopy)
        {
            List<APIParam> paramList = new List<APIParam>();
            // The destination goes first, followed by one source parameter per item. An empty list
            // sends only the destination. The same layout is used by MoveFolders, CopyFiles and
            // MoveFiles.
            paramList.Add(new APIParam("destFolderPath", this.path));
            foreach (Folder folder in foldersToCopy)
            {
                paramList.Add(new APIParam("srcFolderPath", folder.Path));
            }

            Transport.ExecuteCommand(APICommands.COPY_FOLDERS, paramList.ToArray(), accountLogin);
        }

        /// <summary>
        /// Moves one or more folders to this folder.
        /// </summary>
        /// <param name="foldersToMove">List of Folders to move.</param>
        public void MoveFolders(List<Folder> foldersToMove)
        {
            List<APIParam> paramList = new List<APIParam>();
            paramList.Add(new APIParam("destFolderPath", this.path));
            foreach (Folder folder in foldersToMove)
            {
                paramList.Add(new APIParam("srcFolderPath", folder.Path));
            }

            Transport.ExecuteCommand(APICommands.MOVE_FOLDERS, paramList.ToArray(), accountLogin);
        }

        /// <summary>
        /// Copies files to this folder.
        /// </summary>
        /// <param name="filesToCopy">List of Files to copy.</param>
        public void CopyFiles(List<File> filesToCopy)
        {
            List<APIParam> paramList = new List<APIParam>();
            paramList.Add(new APIParam("destFolderPath", this.path));
            foreach (File file in filesToCopy)
            {
                paramList.Add(new APIParam("srcFilePath", file.Path));
            }

            Transport.ExecuteCommand(APICommands.COPY_FILES, paramList.ToArray(), accountLogin);
        }

        /// <summary>
        /// Moves files to this folder.
        /// </summary>
        /// <param name="filesToMove">List of Files to move.</param>
        public void MoveFiles(List<File> filesToMove)
        {
            List<APIParam> paramList = new List<APIParam>();
            paramList.Add(new APIParam("destFolderPath", this.path));
            foreach (File file in filesToMove)
            {
                paramList.Add(new APIParam("srcFilePath", file.Path));
            }

            Transport.ExecuteCommand(APICommands.MOVE_FILES, paramList.ToArray(), accountLogin);
        }

        /// <summary>
        /// Renames this folder.
        /// </summary>
        /// <param name="newName">The new name.</param>
        public void Rename(string newName)
        {
            APIParam[] renameParams = new APIParam[]{
                new APIParam("folderPath", this.path),
                new APIParam("newFolderName", newName)
            };

            // The local path and name change only after the command returns, so a failing rename
            // leaves this object unchanged.
            Transport.ExecuteCommand(APICommands.RENAME_FOLDER, renameParams, accountLogin);

            int last = Path.LastIndexOf('/');
            // Keeps everything up to and including the last slash. For example, "/docs/old"
            // renamed to "new" becomes "/docs/new".
            this.path = Path.Substring(0, last + 1);
            this.path += newName;
            this.name = newName;
        }

        /// <summary>
        /// Create a new file on Brasavex Storage Cloud behind a targetURL this folder.
        /// </summary>
        /// <param name="targetUrl">The URL the new file will be on.</param>
        public void SideloadUrl(string targetUrl)
        {
            // The substring starts at the last slash and keeps it, so an address ending in
            // "/pic.jpg" gives "/pic.jpg" and no separator is added. If the address has no slash,
            // the index is -1 and Substring throws.
            string fileName = targetUrl.Substring(targetUrl.LastIndexOf('/'));
            string destPath = this.path + fileName;
            Utilities.PerformSideload(targetUrl, destPath, null, this.accountLogin);
        }
        
        /// <summary>
        /// Create a new file on Brasavex Storage Cloud behind a targetURL this folder.
        /// </summary>
        /// <param name="targetUrl">The URL the new file will be on.</param>
        /// <param name="newFileName">The name of the new file.</param>
        /// <param name="callbackURL">The callback URL that will be notified of success or failure. If null, no callback will be sent.</param>
        public void SideloadUrl(string targetUrl, string newFileName, string callbackURL)
        {
            // Unlike the overload above, this one adds the separator between the folder path and
            // the new name itself.
            string destPath = this.path + "/" + newFileName;
            Utilities.PerformSideload(targetUrl, destPath, callbackURL, this.accountLogin);
        }
    }
}
