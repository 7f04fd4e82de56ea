/*
 * Turns an XML folder-listing response into read-only objects. FSFolderList takes the whole
 * document, reads four counts under Response/ListFolder, then builds one FSFolderAttributes per
 * Folder element and one FSFileAttributes per File element. FSFolderAttributes adds each
 * subfolder's own folder and file counts to the item attributes its base class reads from the same
 * node.
 */
namespace GartaZo
{
    using System.Collections.Generic;
    using System.Xml;

    internal class FSFolderAttributes : FSItemAttributes
    {
        private int folderCount;
        private int fileCount;

        public int FolderCount
        {
            get
            {
                return this.folderCount;
            }
        }

        public int FileCount
        {
            get
            {
                return this.fileCount;
            }
        }

        /// <summary>
        /// The base constructor runs first on the same node. The node must have FolderCount and
        /// FileCount children holding integers: a missing child makes SelectSingleNode return null
        /// so reading InnerText throws, and non-numeric text makes int.Parse throw a
        /// FormatException.
        /// </summary>
        internal FSFolderAttributes(XmlNode node)
            : base(node)
        {
            this.folderCount = int.Parse(node.SelectSingleNode("FolderCount").InnerText);
            this.fileCount = int.Parse(node.SelectSingleNode("FileCount").InnerText);
        }
    }

    internal class FSFolderList
    {
        private int totalFolderCount;
        private int totalFileCount;
        private int pageFolderCount;
        private int pageFileCount;
        private FSFolderAttributes[] folders;
        private FSFileAttributes[] files;

        public int TotalFolderCount
        {
            get
            {
                return this.totalFolderCount;
            }
        }

        public int TotalFileCount
        {
            get
            {
                return this.totalFileCount;
            }
        }

        public int PageFolderCount
        {
            get
            {
                return this.pageFolderCount;
            }
        }

        public int PageFileCount
        {
            get
            {
                return this.pageFileCount;
            }
        }

        public FSFolderAttributes[] Folder
        {
            get
            {
                return this.folders;
            }
        }

        public FSFileAttributes[] File
        {
            get
            {
                return this.files;
            }
        }

        /// <summary>
        /// Total counts describe the whole folder, while page counts describe only this response.
        /// All four are read as given and are not compared with the lengths of the arrays built
        /// below.
        /// </summary>
        internal FSFolderList(XmlDocument doc)
        {
            this.totalFolderCount = int.Parse(doc.SelectSingleNode("Response/ListFolder/TotalFolderCount").InnerText);
            this.totalFileCount = int.Parse(doc.SelectSingleNode("Response/ListFolder/TotalFileCount").InnerText);
            this.pageFolderCount = int.Parse(doc.SelectSingleNode("Response/ListFolder/PageFolderCount").InnerText);
            this.pageFileCount = int.Parse(doc.SelectSingleNode("Response/ListFolder/PageFileCount").InnerText);

            // Entries keep their document order. Each array is built once here, so the Folder and
            // File properties return the same array instance on every call.
            XmlNodeList foldernodes = doc.SelectNodes("Response/ListFolder/Folder");
            List<FSFolderAttributes> folder = new List<FSFolderAttributes>();
            foreach (XmlNode foldernode in foldernodes)
            {
                folder.Add(new FSFolderAttributes(foldernode));
            }
            this.folders = folder.ToArray();

            XmlNodeList filenodes = doc.SelectNodes("Response/ListFolder/File");
            List<FSFileAttributes> file = new List<FSFileAttributes>();
            foreach (XmlNode filenode in filenodes)
            {
                file.Add(new FSFileAttributes(filenode));
            }
            this.files = file.ToArray();
        }
    }
}
