using System.Xml;

namespace GartaZo
{
    /// <summary>
    /// A stored file, as listed in a folder or found by a search.
    /// </summary>
    public class File : ItemBase
    {
        private long sizeBytes;

        public long SizeBytes { get { return this.sizeBytes; } }

        internal File(AccountLogin accountLogin, FSFileAttributes attributes)
            : base(accountLogin, attributes)
        {
            this.sizeBytes = attributes.SizeBytes;
        }

        internal File(AccountLogin accountLogin, string pathRoot, SearchItem searchItem)
            : base(accountLogin, pathRoot, searchItem)
        {
            this.sizeBytes = searchItem.SizeBytes;
        }
    }

    /// <summary>
    /// File entry from a listing reply, adding its size to the common item attributes.
    /// </summary>
    internal class FSFileAttributes : FSItemAttributes
    {
        private long sizeBytes;

        public long SizeBytes { get { return this.sizeBytes; } }

        internal FSFileAttributes(XmlNode node)
            : base(node)
        {
            this.sizeBytes = long.Parse(node.SelectSingleNode("SizeBytes").InnerText);
        }
    }
}
