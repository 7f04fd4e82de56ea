using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace user
{
    /// <summary>
    /// The licence of a packaged install.
    /// </summary>
    public class TallanorLicense
    {
        public long ExpireTimeTick { get; set; }
        public string CompanyName { get; set; }
        public string Email { get; set; }
        public int UserLine { get; set; }
        public int StorageLine { get; set; }
        public long CreateTimeTick { get; set; }
        public long GrantTimeTick { get; set; }
        public string pkid { get; set; }
        public int Version { get; set; }
        public string PackageId { get; set; }

        /// <summary>
        /// Loads the installed licence: the "license" value (tag "sys") kept for the install under
        /// the empty Guid, Base64 of this class's XML. With none installed ExpireTimeTick stays 0,
        /// which is long past.
        /// </summary>
        public void FromDatabase()
        {
            List<NamedValue> list = DB.xaf_get_named_value_byuid(Guid.Empty, "license", "sys");
            if (list == null || list.Count == 0)
                return;
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(list[0].Value)))
            {
                TallanorLicense lic = (TallanorLicense)new XmlSerializer(typeof(TallanorLicense)).Deserialize(stream);
                ExpireTimeTick = lic.ExpireTimeTick;
                CompanyName = lic.CompanyName;
                Email = lic.Email;
                UserLine = lic.UserLine;
                StorageLine = lic.StorageLine;
                CreateTimeTick = lic.CreateTimeTick;
                GrantTimeTick = lic.GrantTimeTick;
                pkid = lic.pkid;
                Version = lic.Version;
                PackageId = lic.PackageId;
            }
        }

        /// <summary>This install's package id: made once and kept as "package_id" (tag "sys") under the empty Guid.</summary>
        public static string GetPackageId()
        {
            string id = ClusterSettings.GetSingleSetting("package_id", "sys");
            if (string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                ClusterSettings.AddOrUpdateSetting("package_id", id, "sys");
            }
            return id;
        }

        /// <summary>Base64 of this licence's XML, the form FromDatabase reads.</summary>
        public string ToBase64String()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new XmlSerializer(typeof(TallanorLicense)).Serialize(stream, this);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
