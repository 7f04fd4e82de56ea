using System;
using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// Represents file and folder search results.
    /// </summary>
    public class SearchItem
    {
        /// <summary>
        /// All values are fixed at construction and have no setters.
        /// </summary>
        string itemPath;
        string itemName;
        DateTime createdDate;
        long sizeBytes;
        string fileType;
        bool isFile;

        /// <summary>
        /// The login and path root are kept so GetItemBase can build live File and Folder objects.
        /// </summary>
        AccountLogin accountLogin;
        string pathRoot;

        /// <summary>
        /// Every child element must be present. A missing one makes SelectSingleNode return null,
        /// and reading InnerText then throws. Bad number or boolean text throws FormatException,
        /// and the date is parsed with the current culture.
        /// </summary>
        internal SearchItem(AccountLogin accountLogin, string pathRoot, XmlNode node)
        {
            itemPath = node.SelectSingleNode("ItemPath").InnerText;
            itemName = node.SelectSingleNode("ItemName").InnerText;
            createdDate = Convert.ToDateTime(node.SelectSingleNode("CreatedDate").InnerText);
            sizeBytes = long.Parse(node.SelectSingleNode("SizeBytes").InnerText);
            fileType = node.SelectSingleNode("FileType").InnerText;
            isFile = bool.Parse(node.SelectSingleNode("IsFile").InnerText);
            this.accountLogin = accountLogin;
            this.pathRoot = pathRoot;
        }

        /// <summary>
        /// Copies the values straight from the web service result, without any parsing.
        /// </summary>
        internal SearchItem(AccountLogin accountLogin, string pathRoot, WSIMFS.SearchItem searchItem)
        {
            itemPath = searchItem.ItemPath;
            itemName = searchItem.ItemName;
            createdDate = searchItem.CreatedDate;
            sizeBytes = searchItem.SizeBytes;
            fileType = searchItem.FileType;
            isFile = searchItem.IsFile;

            this.accountLogin = accountLogin;
            this.pathRoot = pathRoot;
        }

        /// <summary>
        /// The full path (including ItemName) of the search result item.
        /// </summary>
        public string ItemPath
        {
            get
            {
                return itemPath;
            }
        }

        /// <summary>
        /// The item name of the search result item.
        /// </summary>
        public string ItemName
        {
            get
            {
                return itemName;
            }
        }

        /// <summary>
        /// The creation date of the search result item.
        /// </summary>
        public DateTime CreatedDate
        {
            get
            {
                return createdDate;
            }
        }

        /// <summary>
        /// The file size in bytes of the search result item.  If the result is a folder, "-1" is returned.
        /// </summary>
        public long SizeBytes
        {
            get
            {
                return sizeBytes;
            }
        }

        /// <summary>
        /// The file type of the search result item.  If the result is a folder, null is returned.
        /// </summary>
        public string FileType
        {
            get
            {
                return fileType;
            }
        }

        /// <summary>
        /// Whether the search result item is a file (true) or folder (false).
        /// </summary>
        public bool IsFile
        {
            get
            {
                return isFile;
            }
        }

        /// <summary>
        /// Returns an ItemBase representation of this search result.
        /// </summary>
        /// <returns>The search result as an ItemBase object.</returns>
        public ItemBase GetItemBase()
        {
            ItemBase item;
            if (isFile)
            {
                item = new File(accountLogin, pathRoot, this);
            }
            else
            {
                // Building a Folder sends a one-item listing request to fill its totals, so this
                // branch goes to the service.
                item = new Folder(accountLogin, pathRoot, this);
            }

            return item;
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        public override string ToString()
        {
            return itemName;
        }
    }
}
