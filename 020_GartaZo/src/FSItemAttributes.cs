/*
 * Turns an XML item node into name, path, creation date, metadata and tag values, and picks the
 * last-modified stamp and MD5 out of keyed metadata entries; a second constructor fills only name
 * and path.
 */
using System;
using System.Xml;
using System.Diagnostics;

namespace GartaZo
{
	public class FSItemAttributes
	{
		// Item Attributes
		private string name;
		private string path;
		private DateTime createdDate;
		private string metaData;
		private string fileTags;
		public string LastModified { get; set; }
        public string MD5 { get; set; }

		public string Name { get { return this.name; } }
		public string Path { get { return this.path; } }
		public DateTime CreatedDate { get { return this.createdDate; } }
		public string MetaData { get { return this.metaData; } }
		public string FileTags { get { return this.fileTags; } }

		internal FSItemAttributes(XmlNode node)
		{
			// Each of these five child elements must exist, since SelectSingleNode returns null
			// for a missing one and reading InnerText then throws; the CreatedDate text must also
			// parse under the current culture or DateTime.Parse throws.
			this.name = node.SelectSingleNode("Name").InnerText;
			this.path = node.SelectSingleNode("Path").InnerText;
			this.createdDate = DateTime.Parse(node.SelectSingleNode("CreatedDate").InnerText);
			this.metaData = node.SelectSingleNode("Metadata").InnerText;
			this.fileTags = node.SelectSingleNode("FileTags").InnerText;
            XmlNodeList elemMeta = node.SelectNodes("Metadata/Metadata/Data");
            if (elemMeta != null && elemMeta.Count > 0)
            {
                foreach (XmlNode elem in elemMeta)
                {
                    Trace.WriteLine(elem.InnerText);
                    // Data elements without a Key attribute are skipped, and if a key repeats, the
                    // later element's text wins.
                    XmlAttribute attKey = elem.Attributes["Key"];
                    if (attKey == null)
                        continue;
                    
                    if (attKey.Value == "xgmodified")
                        this.LastModified = elem.InnerText;
                    else if (attKey.Value == "MD5")
                        this.MD5 = elem.InnerText;
                }
            }
		}

        /// <summary>
        /// Leaves the creation date at its default and the metadata, tags, LastModified and MD5
        /// unset.
        /// </summary>
        internal FSItemAttributes(string name, string path)
        {
            this.name = name;
			this.path = path;
        }

	};
};
