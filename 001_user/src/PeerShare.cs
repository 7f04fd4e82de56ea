/*
 * Describes a peer share from the owner's side: its id, name, owner, path, directory flag,
 * creation time, memo and password. The expiry is kept as a DateTime and exchanged only as a UTC
 * string. IsPublicUrl and IsFileRequest have no DataMember, so they are not part of the data
 * contract.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    [DataContract(Namespace = "")]
    public class PeerShare
    {
        public bool IsPublicUrl { get; set; }
        public bool IsFileRequest { get; set; }
        private Guid _shareuid;
        private String _sharename;
        private Guid _publisher;
        private String _dir;
        private bool _isdir;
        private DateTime _created;
        /// <summary>
        /// Holds the expiry behind ExpireTime. XmlIgnore keeps XmlSerializer from writing it a
        /// second time next to the string form.
        /// </summary>
        [XmlIgnore]
        public DateTime _expire { get; set; }
        private String _memo;
        private String _password;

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
        public Guid OwnerUid
        {
            get { return _publisher; }
            set { _publisher = value; }
        }


        [DataMember(Order = 3)]
        public String PathLocation
        {
            get { return _dir; }
            set { _dir = value; }
        }

        [DataMember(Order = 4)]
        public Boolean IsDir
        {
            get { return _isdir; }
            set { _isdir = value; }
        }

        [DataMember(Order = 5)]
        public DateTime CreateTime
        {
            get { return _created; }
            set { _created = value; }
        }

        [DataMember(Order=6)]
        public string ExpireTime {
            // Values of Kind Local or Unspecified are treated as local time and shifted to UTC,
            // then formatted with the "u" pattern yyyy-MM-dd HH:mm:ssZ.
            get {
                DateTime d = _expire;
                d = d.ToUniversalTime();
                return d.ToString("u");
            }
            // A null value, or text that DateTime.Parse rejects, yields DateTime.Now, and a
            // rejected value first writes its parse message to Trace. A bad expiry therefore never
            // makes deserialization fail.
            set {
                if (value == null)
                    _expire = DateTime.Now;
                else {
                    try {
                        _expire = DateTime.Parse(value);
                    }
                    catch(Exception e) {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                        _expire = DateTime.Now;
                    }
                }
            }
        }

        [DataMember(Order=7)]
        public String Memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        [DataMember(Order=8)]
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

    }
}
