/*
 * Models share access control. ShareACL is one entry tying a user, known by Guid, name, email and
 * a SID string, to a share, with an allow/deny flag and read and write flags. ShareForUser is a
 * share as one user sees it, with its rights, name and dates. ShareForSys extends it with domain,
 * publisher, configuration, directory and subscription state. ShareForUserResult and
 * ShareForSysResult wrap lists of these as Result types.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    #region New ShareAcl (March 6, 2016) Proxying
    [DataContract(Namespace = "")]
    public class ShareACL
    {
        /// <summary>
        /// PkId is a long, while the share and user keys beside it are Guids.
        /// </summary>
        private long _pkid;
        private Guid _shareuid;
        private Guid _useruid;
        private Boolean _allowdeny;
        private Boolean _canwrite;
        private Boolean _canread;
        private string _firstname;
        private string _lastname;
        private string _email;
        /// <summary>
        /// SID defaults to "*" for entries built with new. A deserialized entry that omits SID
        /// holds null, because initializers are skipped.
        /// </summary>
        private string _sid = "*";

        [DataMember(Order = 0)]
        public long PkId
        {
            get { return _pkid; }
            set { _pkid = value; }
        }

        [DataMember(Order = 1)]
        public Guid ShareUid
        {
            get { return _shareuid; }
            set { _shareuid = value; }
        }

        [DataMember(Order = 2)]
        public Guid UserUid
        {
            get { return _useruid; }
            set { _useruid = value; }
        }

        [DataMember(Order = 3)]
        public Boolean AllowDeny
        {
            get { return _allowdeny; }
            set { _allowdeny = value; }
        }

        [DataMember(Order = 4)]
        public bool CanWrite
        {
            get { return _canwrite; }
            set { _canwrite = value; }
        }

        [DataMember(Order = 5)]
        public bool CanRead
        {
            get { return _canread; }
            set { _canread = value; }
        }

        [DataMember(Order = 6)]
        public string FirstName
        {
            get { return _firstname; }
            set { _firstname = value; }
        }

        [DataMember(Order = 7)]
        public string LastName
        {
            get { return _lastname; }
            set { _lastname = value; }
        }

        [DataMember(Order = 8)]
        public string Email
        {
            get { return _email; }
            set { _email = value;  }
        }

        [DataMember(Order=9)]
        public string SID
        {
            get { return _sid; }
            set { _sid = value; }
        }
    }

    [DataContract(Namespace = "")]
    public class ShareForUser
    {
        private Guid _shareuid;
        private Boolean _allowdeny;
        private Boolean _canwrite;
        private Boolean _canread;
        private String _sharename;
        private DateTime _created;
        private DateTime _expire;
        private bool _canshare;

        /// <summary>
        /// Copies all eight properties through their setters. Guid, bool and DateTime are value
        /// types and strings are immutable, so the copy shares no mutable state with su. A null su
        /// throws NullReferenceException on the first read.
        /// </summary>
        public ShareForUser(ShareForUser su)
        {
            this.AllowDeny = su.AllowDeny;
            this.ShareUid = su.ShareUid;
            this.CanWrite = su.CanWrite;
            this.CanRead = su.CanRead;
            this.ShareName = su.ShareName;
            this.CreateDate = su.CreateDate;
            this.Expiration = su.Expiration;
            this.CanShare = su.CanShare;
        }

        /// <summary>
        /// Needed for code that creates instances with new and fills them afterwards, because
        /// declaring the copy constructor removes the implicit parameterless one.
        /// </summary>
        public ShareForUser() { }

        [DataMember(Order=0)]
        public Guid ShareUid
        {
            get { return _shareuid;}
            set { _shareuid = value;}
        }

        [DataMember(Order=1)]
        public Boolean AllowDeny
        {
            get { return _allowdeny; }
            set { _allowdeny = value; }
        }

        [DataMember(Order = 2)]
        public Boolean CanWrite 
        {
            get { return _canwrite; }
            set { _canwrite = value; }
        }

        [DataMember(Order = 3)]
        public Boolean CanRead
        {
            get { return _canread; }
            set { _canread = value; }
        }

        [DataMember(Order = 4)]
        public String ShareName
        {
            get { return _sharename; }
            set { _sharename = value; }
        }

        [DataMember(Order = 5)]
        public DateTime CreateDate
        {
            get { return _created; }
            set { _created = value; }
        }

        [DataMember(Order = 6)]
        public DateTime Expiration
        {
            get { return _expire; }
            set { _expire = value; }
        }

        [DataMember(Order=7)]
        public bool CanShare
        {
            get { return _canshare; }
            set { _canshare = value; }
        }
    }

    [DataContract(Namespace = "")]
    public class ShareForSys : ShareForUser
    {
        private Guid _domainid;
        private Guid _publisherid;
        private string _config;
        private string _dir;
        private Boolean _subscribed;

        /// <summary>
        /// DomainId repeats Order 7, which CanShare uses in the base class. This causes no clash,
        /// because DataContractSerializer writes every ShareForUser member before any ShareForSys
        /// member.
        /// </summary>
        [DataMember(Order=7)]
        public Guid DomainId
        {
            get { return _domainid; }
            set { _domainid = value; }
        }

        [DataMember(Order=8)]
        public Guid PublisherId
        {
            get { return _publisherid; }
            set { _publisherid = value; }
        }

        [DataMember(Order=9)]
        public string Config
        {
            get { return _config;}
            set {_config = value;}
        }

        [DataMember(Order=10)]
        public String Dir
        {
            get { return _dir;}
            set {_dir=value;}
        }

        [DataMember(Order=11)]
        public Boolean Subscribed
        {
            get { return _subscribed;}
            set {_subscribed=value;}
        }

    }

    [DataContract(Namespace = "")]
    public class ShareForSysResult : Result
    {
        /// <summary>
        /// Starts null, not empty, so callers must check it before iterating.
        /// </summary>
        private List<ShareForSys> _meta = null;

        [DataMember(Order = 3)]
        public List<ShareForSys> ShareList
        {
            get { return _meta; }
            set { _meta = value; }
        }
    }

    [DataContract(Namespace = "")]
    public class ShareForUserResult : Result
    {
        /// <summary>
        /// Also null until assigned. An unset list and a missing one look the same to callers.
        /// </summary>
        private List<ShareForUser> _meta = null;

        [DataMember(Order = 3)]
        public List<ShareForUser> ShareList
        {
            get { return _meta; }
            set { _meta = value; }
        }
    }

    #endregion New ShareAcl (March 6, 2016) Proxying
}
