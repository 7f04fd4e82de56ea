using System.Runtime.Serialization.Json;
using System.Net;

namespace user
{
    /// <summary>
    /// As of 8-12-2015, the user can chose the Cloud Data Centre
    /// has this class TallanorCloudZone will exchanges zone info
    /// between the cloud and the client.
    /// </summary>
    public class TallanorCloudZone
    {
        /// <summary>
        /// The public fields and the properties expose the same values. Under default serialization
        /// both are written, so each value can appear twice.
        /// </summary>
        public string m_NameSpace = null;
        public string m_ZoneName = null;
        public string m_Portal = null;
        public string m_Dns = null;

        /// <summary>
        /// The property is named NameSpaceEndPoint, not NameSpace, so it is serialized under a
        /// different name than its m_NameSpace field.
        /// </summary>
        public string NameSpaceEndPoint
        {
            get
            {
                return m_NameSpace;
            }
            set
            {
                m_NameSpace = value;
            }
        }

        public string ZoneName
        {
            get
            {
                return m_ZoneName;
            }
            set
            {
                m_ZoneName = value;
            }
        }

        public string Portal
        {
            get
            {
                return m_Portal;
            }
            set
            {
                m_Portal = value;
            }
        }

        public string Dns
        {
            get
            {
                return m_Dns;
            }
            set
            {
                m_Dns = value;
            }
        }
    }
}
