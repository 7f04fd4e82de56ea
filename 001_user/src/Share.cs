/*
 * Describes a share record: id, name, publisher, directory, creation and expiry times, domain, and
 * two switches for CIFS access and sharing, as a data contract with no XML namespace. Unlike
 * PeerShare, ExpireTime here is serialized directly as a DateTime.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    [DataContract(Namespace = "")]
    public class Share
    {
        private Guid _shareuid;
        private String _sharename;
        private Guid _publisher;
        private String _dir;
        private DateTime _created;
        private DateTime _expire;
        private Guid _domainid;
        /// <summary>
        /// Both switches default to true for objects built with new. DataContractSerializer skips
        /// initializers, so a deserialized Share without these members reads them as false.
        /// </summary>
        private bool _EnableCifs = true;
        private bool _EnableSharing = true;

        [DataMember (Order=0)]
        public Guid ShareUid
        {
            get { return _shareuid; }
            set { _shareuid = value; }
        }

        [DataMember(Order = 1)]
        public String ShareName
        {
            get { return _sharename; }
            set { _sharename= value; }
        }

        [DataMember(Order = 2)]
        public Guid Publisher
        {
            get { return _publisher; }
            set { _publisher = value; }
        }


        [DataMember(Order = 3)]
        public String DirLocation
        {
            get { return _dir; }
            set { _dir = value; }
        }

        [DataMember(Order = 4)]
        public DateTime CreateTime
        {
            get { return _created; }
            set { _created = value; }
        }

        [DataMember(Order=5)]
        public DateTime ExpireTime {
            get { return _expire; }
            set { _expire = value;  }
        }

        [DataMember(Order = 6)]
        public Guid DomainId
        {
            get { return _domainid; }
            set { _domainid = value; }
        }

        [DataMember(Order=7)]
        public bool EnableCifs
        {
            get { return _EnableCifs; }
            set { _EnableCifs = value; }
        }

        /// <summary>
        /// EnableCifs and EnableSharing share Order 7. Members with equal order are written
        /// alphabetically, so EnableCifs comes first.
        /// </summary>
        [DataMember(Order = 7)]
        public bool EnableSharing
        {
            get { return _EnableSharing; }
            set { _EnableSharing = value; }
        }
    }
}
