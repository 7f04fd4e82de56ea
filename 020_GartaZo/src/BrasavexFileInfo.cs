/*
 * Builds file details from an XML response node: the text of the ModifiedDate, CreatedDate, IsFile
 * and SizeBytes children is parsed into the public fields, and the Metadata/Metadata/Data entries
 * are scanned for an MD5 value to use as Etag. Success reports whether the parsing block
 * completed.
 */
using System;
using System.Xml;

namespace GartaZo
{
    public class BrasavexFileInfo
    {
        public DateTime LastModify;
        public DateTime CreateDate;
        public bool Success = false;

        public long Size = 0;
        public bool Exists = true;
        public string Etag = null;
        public bool IsFile = true;

        public BrasavexFileInfo (XmlNode node)
        {
            // parse node elements
            string ModifiedDate = node.SelectSingleNode("ModifiedDate").InnerText;
            string CreateDate = node.SelectSingleNode("CreatedDate").InnerText;
            string isFile = node.SelectSingleNode("IsFile").InnerText;
            string sizeBytes = node.SelectSingleNode("SizeBytes").InnerText;
            XmlNodeList MDArray = node.SelectNodes("Metadata/Metadata/Data");

            try
            {
                // convert to class params
                this.LastModify = DateTime.Now;
                DateTime.TryParse(ModifiedDate, out this.LastModify);
                this.CreateDate = DateTime.Now;
                DateTime.TryParse(CreateDate, out this.CreateDate);
                this.IsFile = true;
                bool.TryParse(isFile, out this.IsFile);
                this.Size = 0;
                long.TryParse(sizeBytes, out this.Size);

                if (MDArray != null)
                {
                    // Each Data node whose Key attribute is MD5 sets Etag, so with several such
                    // nodes the last one in document order wins.
                    foreach (XmlNode node2 in MDArray)
                    {
                        foreach (XmlAttribute attribute in node2.Attributes)
                        {
                            if ((attribute.Name == "Key") && (attribute.Value == "MD5"))
                            {
                                Etag = node2.InnerText;
                            }
                        }
                    }
                }

                // Without an MD5 entry the Etag falls back to the current tick count, so two reads
                // of the same file give different tags.
                if (this.Etag == null)
                {
                    this.Etag = DateTime.Now.Ticks.ToString();
                }

                // Reached only when no exception escaped the parsing above; the catch leaves
                // Success false.
                this.Success = true;
            }
            catch (Exception)
            {
                this.Success = false;
            }
        }
    }
}
