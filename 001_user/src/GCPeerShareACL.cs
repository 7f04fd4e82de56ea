/*
 * Models one person's access entry on a peer share and, through PeerShareReceived, the fuller view
 * of a share as seen by its recipient. Both classes keep an expiry as a DateTime but exchange it
 * only as a string. The getter converts the value to UTC and formats it, and the setter parses it
 * back, falling back to the current time on null or unparsable input. The DateTime properties are
 * marked XmlIgnore, so XmlSerializer writes only the string form. PeerShareReceived inherits every
 * contract member of PeerShareACL, and DataContractSerializer writes those before the derived
 * members.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    #region PeerShareManagement Proxying
    [DataContract(Namespace = "")]
    /// <summary>
    /// One share has one ACLs.If one user in the ACL then the user can access the share
    /// </summary>
    public class PeerShareACL
    {
        /// <summary>
        /// PathLoc, Creator, ShareLink and CreateTime carry no DataMember attribute, so the data
        /// contract serializers neither write nor read them.
        /// </summary>
        public string PathLoc { get; set; }
        public string Creator { get; set; }
        public string ShareLink { get; set; }
        public DateTime CreateTime { get; set; }
        private Guid _pkid;
        private Guid _shareuid;
        private String _useremail;
        private Boolean _canwrite;
        private Boolean _canread;
        private Boolean _candelete;
        private String _password;
        private String _publiclink;
        /// <summary>
        /// Holds the expiry behind Expiration. It has no DataMember, so in the data contract it
        /// travels only as that string.
        /// </summary>
        [XmlIgnore]
        public DateTime _expiration { get; set; }
        private Boolean _mineexpired;
        private String displayexpiretime;

        [DataMember (Order=0)]
        public Guid PkId
        {
            get { return _pkid; }
            set { _pkid = value; }
        }

        [DataMember (Order=1)]
        public Guid ShareUid
        {
            get { return _shareuid; }
            set { _shareuid = value; }
        }

        [DataMember(Order = 2)]
        public String UserEmail
        {
            get { return _useremail; }
            set { _useremail = value; }
        }

        [DataMember(Order = 3)]
        public Boolean CanWrite
        {
            get { return _canwrite; }
            set { _canwrite = value; }
        }

        [DataMember(Order = 4)]
        public Boolean CanRead
        {
            get { return _canread; }
            set { _canread = value; }
        }

        [DataMember(Order = 5)]
        public Boolean CanDelete
        {
            get { return _candelete; }
            set { _candelete = value; }
        }


        [DataMember (Order=6)]
        public String Password
        {
            get { return _password; }
            set { _password = value; }
        }

        [DataMember(Order = 7)]
        public string Expiration
        {
            // A value of Kind Local or Unspecified is treated as local time and shifted to UTC,
            // while one of Kind Utc is left as is. The "u" pattern then yields yyyy-MM-dd
            // HH:mm:ssZ.
            get {
                DateTime d = _expiration;
                d = d.ToUniversalTime();
                return d.ToString("u");
            }
            // A null value, or text that DateTime.Parse rejects, becomes DateTime.Now instead of
            // an exception, and a parse failure writes its message to Trace. A string produced by
            // the getter ends in Z, so it parses to local time, and reading it again gives the
            // same UTC text.
            set {
                if (value == null)
                    _expiration = DateTime.Now;
                else {
                    try {
                        _expiration = DateTime.Parse(value);
                    }
                    catch (Exception e) {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                        _expiration = DateTime.Now;
                    }
                }
            }
        }

        [DataMember(Order=8)]
        public bool MineExpired
        {
            get { return _mineexpired; }
            set { _mineexpired = value; }
        }

        [DataMember(Order = 9)]
        public string DisplayExpireTime
        {
            get { return displayexpiretime; }
            set { displayexpiretime = value; }
        }

        /// <summary>
        /// DisplayExpireTime and PublicLink share Order 9. DataContractSerializer orders equal
        /// values alphabetically, so DisplayExpireTime is written first.
        /// </summary>
        [DataMember(Order = 9)]
        public string PublicLink
        {
            get { return _publiclink; }
            set { _publiclink = value; }
        }

    }



    /// <summary>
    /// Adds the recipient's view: share name, location, owner identity, file size, its own
    /// password, and a second expiry. That expiry uses the same string conversion as Expiration but
    /// keeps its own field.
    /// </summary>
    [DataContract(Namespace = "")]
    public class PeerShareReceived : PeerShareACL
    {
        private String _sharename;
        private String _dir;
        private bool _isdir;
        private DateTime _created;
        [XmlIgnore]
        public DateTime _expire2 { get; set; }
        private String _memo;
        private String _password2;

        private string _firstname,_lastname,_owneremail;
        private Guid _owneruid;

        private bool _shareexpired;

        private long _filesize;

        [DataMember(Order = 9)]
        public String ShareName
        {
            get { return _sharename; }
            set { _sharename = value; }
        }

        [DataMember(Order = 10)]
        public String PathLocation
        {
            get { return _dir; }
            set { _dir = value; }
        }

        [DataMember(Order = 11)]
        public Boolean IsDir
        {
            get { return _isdir; }
            set { _isdir = value; }
        }

        /// <summary>
        /// This CreateTime has its own field and hides the base CreateTime. Setting the value
        /// through a PeerShareACL reference therefore does not change the value serialized here at
        /// Order 12.
        /// </summary>
        [DataMember(Order = 12)]
        public DateTime CreateTime
        {
            get { return _created; }
            set { _created = value; }
        }

        [DataMember(Order = 13)]
        public string ShareExpireTime {
            get {
                DateTime d = _expire2;
                d = d.ToUniversalTime();
                return d.ToString("u");
            }
            set {
                if (value == null)
                    _expire2 = DateTime.Now;
                else {
                    try {
                        // Same rules as the base Expiration setter: null or unparsable input
                        // becomes DateTime.Now, and a parse failure is traced.
                        _expire2 = DateTime.Parse(value);
                    }
                    catch (Exception e) {
                        System.Diagnostics.Trace.WriteLine(e.Message);
                        _expire2 = DateTime.Now;
                    }
                }
            }
        }

        [DataMember(Order = 14)]
        public String Memo
        {
            get { return _memo; }
            set { _memo = value; }
        }

        [DataMember(Order = 15)]
        public String SharePassword
        {
            get { return _password2; }
            set { _password2 = value; }
        }

        [DataMember(Order=16)]
        public string FirstName
        {
            get {return _firstname;}
            set {_firstname = value;}
        }

        [DataMember(Order=17)]
        public string LastName
        {
            get { return _lastname; }
            set { _lastname = value; }
        }

        [DataMember(Order=18)]
        public string OwnerEmail
        {
            get { return _owneremail; }
            set { _owneremail = value; }
        }

        [DataMember(Order=19)]
        public Guid OwnerUid
        {
            get { return _owneruid; }
            set { _owneruid = value; }
        }

        /// <summary>
        /// OwnerUid and ShareExpired both use Order 19, so they are written alphabetically,
        /// OwnerUid first.
        /// </summary>
        [DataMember(Order = 19)]
        public bool ShareExpired
        {
            get { return _shareexpired; }
            set { _shareexpired = value; }
        }

        [DataMember(Order=20)]
        public long FileSize
        {
            get { return _filesize; }
            set { _filesize = value; }
        }



        
    }
    #endregion PeerShareManagement Proxying

}
