/*
 * Wraps a share together with its ACL list. The constructor copies nine properties from an
 * existing share, and GetShareAcl scans m_AclList for the entry that names the user directly or
 * names one of the user's groups.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace VelteZo
{
    public class TeamFolder : user.Share
    {
        public List<user.ShareACL> m_AclList = null;

        public TeamFolder(user.Share s)
        {
            this.CreateTime = s.CreateTime;
            this.DirLocation = s.DirLocation;
            this.DomainId = s.DomainId;
            this.EnableCifs = s.EnableCifs;
            this.EnableSharing = s.EnableSharing;
            this.ExpireTime = s.ExpireTime;
            this.Publisher = s.Publisher;
            this.ShareName = s.ShareName;
            this.ShareUid = s.ShareUid;
        }

        /// <summary>
        /// List order decides: an entry matching one of the user's groups wins over a later entry
        /// for the user. Returns null when the list is unset or nothing matches.
        /// </summary>
        public user.ShareACL GetShareAcl(Guid UserId, List<FileSysGroup> grps)
        {
            if (this.m_AclList == null)
                return null;

            foreach (user.ShareACL acl in this.m_AclList)
            {
                if (acl.UserUid == UserId)
                    return acl;

                if (grps != null)
                {
                    string gid = acl.UserUid.ToString();

                    foreach (FileSysGroup g in grps)
                    {
                        if (string.Compare(gid, g.GroupId, true) == 0)
                            return acl;
                    }
                }
            }

            return null;
        }
    }
}
