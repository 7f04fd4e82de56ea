/*
 * Holds one user's permissions on a shared folder: a user id plus four flags for write, read,
 * delete and list, serialized in that order as data contract members with no XML namespace.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace user
{
    #region SharedFolder Management Proxying

    /// <summary>
    /// Every flag defaults to false, so a new entry, or one deserialized without a flag, grants
    /// that right only when it is set explicitly.
    /// </summary>
    [DataContract(Namespace = "")]
    public class FolderACL
    {
        private String _userid;
        private Boolean _canwrite;
        private Boolean _canread;
        private Boolean _candelete;
        private bool _canlist;

        [DataMember(Order = 0)]
        public string UserId
        {
            get { return _userid; }
            set { _userid = value; }
        }

        [DataMember(Order = 1)]
        public Boolean CanWrite
        {
            get { return _canwrite; }
            set { _canwrite = value; }
        }

        [DataMember(Order = 2)]
        public Boolean CanRead
        {
            get { return _canread; }
            set { _canread = value; }
        }

        [DataMember(Order = 3)]
        public Boolean CanDelete
        {
            get { return _candelete; }
            set { _candelete = value; }
        }

        [DataMember(Order=4)]
        public bool CanList
        {
            get { return _canlist; }
            set { _canlist = value; }
        }
    }
    #endregion SharedFolder Management Proxying
}
