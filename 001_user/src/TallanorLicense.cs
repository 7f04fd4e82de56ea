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
        /// <summary>Users the licence grants; 0 without one.</summary>
        public int UserLine { get; set; }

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
                UserLine = lic.UserLine;
            }
        }
    }
}
