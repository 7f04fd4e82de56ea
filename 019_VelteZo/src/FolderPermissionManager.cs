/*
 * Holds one user's folder ACL strings, keeps them in step with the "folder_acls" cluster settings,
 * and finds the entry that governs a given path. An ACL string is a ';'-separated list of entries
 * "id,list,read,write,delete"; wherever entries are parsed, those with fewer than five comma
 * fields are skipped. LoadInitialPermissions and SetFolderPermission maintain FolderPermissions.
 * Each change in SetFolderPermission clears the expanded cache, so the ExpandedFolderPermissions
 * getter rebuilds it through ExpandPermissions, which appends SIDs and e-mails and, in default
 * group mode, spells groups out into their members. GetUserSid caches user lookups in m_SidMap.
 */
using System;
using System.Collections.Generic;

using System.Web.SessionState;

using System.Security.Permissions;
using System.Security.Principal;

using System.Runtime.InteropServices;

using System.Net.Mail;

using user;
using System.DirectoryServices;


namespace VelteZo
{
    public class FolderPermissionManager
    {
        /// <summary>
        /// One FolderAcls per folder location; SetFolderPermission stores locations without a
        /// leading '/', and GetFolderPermission matches paths against them.
        /// </summary>
        public List<FolderAcls> FolderPermissions = new List<FolderAcls>();
        /// <summary>
        /// Owner whose "folder_acls" settings are read and written; it must be set before
        /// LoadInitialPermissions or SetFolderPermission.
        /// </summary>
        public Guid UserId;

        /// <summary>
        /// Working list built by ExpandPermissions. The Ex field is what readers get once expansion
        /// has finished, and SetFolderPermission resets both fields to null together.
        /// </summary>
        public List<FolderAcls> m_ExpandedFolderPermissions = null;
        public List<FolderAcls> m_ExpandedFolderPermissionsEx = null;
        /// <summary>
        /// Returns the published list when there is one; otherwise it expands under the lock. If
        /// expansion throws, null is returned, and because the Ex field stays null the next read
        /// tries again.
        /// </summary>
        public List<FolderAcls> ExpandedFolderPermissions
        {
            get
            {
                lock (CACHE_LOCK)
                {
                    if (m_ExpandedFolderPermissionsEx != null)
                        return m_ExpandedFolderPermissionsEx;
                }

                //The expand may failed because not all domains are ready or domain changed configuration
                //We would like to exit gracefully through
                try
                {
                    lock (CACHE_LOCK)
                    {
                        // Expands and publishes under the lock, so an update cannot slip in
                        // between and concurrent readers all see the same list.
                        if (m_ExpandedFolderPermissionsEx == null)
                        {
                            ExpandPermissions();
                            m_ExpandedFolderPermissionsEx = m_ExpandedFolderPermissions;
                        }
                    }
                }
                catch (Exception )
                {
                }

                return m_ExpandedFolderPermissionsEx;
            }

        }

        public Dictionary<string, string> m_SidMap = new Dictionary<string, string>();
        /// <summary>
        /// Must be set before expansion, because ExpandPermissions reads its m_GroupMgr for the
        /// group mode and for group lookups.
        /// </summary>
        public FileSysUser m_User = null;

        /// <summary>
        /// Asks GladUserMgr up to three times and caches only a user it finds, so unknown ids are
        /// looked up again on every call. A user with SID S and e-mail E gives "S", a newline, then
        /// "E"; a user without a SID gives "*" in place of S. A UserId that is not a GUID throws
        /// from new Guid. The first value cached for an id is kept.
        /// </summary>
        public string GetUserSid(string UserId)
        {
            lock (CACHE_LOCK)
            {
                if (m_SidMap.ContainsKey(UserId))
                    return m_SidMap[UserId];
            }

            SingleUser userobj = null;

            for (int i = 0; i < 3; i++)
            {
                userobj = GladUserMgr.GetUserObject(new Guid(UserId));
                if (userobj != null)
                    break;
            }
           
            if (userobj != null)
            {
                string sid = userobj.Sid;
                if (string.IsNullOrEmpty(sid))
                    sid = "*";

                sid += "\n" + userobj.Email;

                lock (CACHE_LOCK)
                {
                    if (false == m_SidMap.ContainsKey(UserId))
                        m_SidMap[UserId] = sid; 
                }
                return sid;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds m_ExpandedFolderPermissions from FolderPermissions, producing one FolderAcls
        /// per folder with the same Location. Each kept entry is the original entry plus two
        /// fields. In directory mode these are the group's SID and name when GetGroupById finds a
        /// group with a SID; otherwise they are the user's SID and e-mail from GetUserSid. If
        /// neither lookup succeeds, the entry keeps only its original fields. Short entries are
        /// dropped from the output.
        /// </summary>
        public void ExpandPermissions()
        {
            m_ExpandedFolderPermissions = new List<FolderAcls>();

            bool defaultGroup = m_User.m_GroupMgr.m_DefaultGroup;

            foreach (FolderAcls fa in FolderPermissions)
            {
                string[] splitAcls = fa.FolderPerms.Split(';');
                string newPermission = "";
                foreach (string perms in splitAcls)
                {
                    string[] parts = perms.Split(',');

                    if (parts.Length < 5)
                        continue;

                    if (defaultGroup == false)
                    {
                        if (string.IsNullOrEmpty(newPermission) == false)
                            newPermission += ";";

                        newPermission += perms;

                        FileSysGroup group = m_User.m_GroupMgr.GetGroupById(parts[0]);
                        if (group != null && !string.IsNullOrEmpty(group.Sid))
                        {
                            newPermission += "," + group.Sid + "," + group.GroupName;
                        }
                        else
                        {
                            try
                            {
                                string userInfo = GetUserSid(parts[0]);
                                if (!string.IsNullOrEmpty(userInfo))
                                {
                                    string[] sidEmails = userInfo.Split('\n');
                                    if (sidEmails.Length == 2)
                                    {
                                        newPermission += "," + sidEmails[0] + "," + sidEmails[1];
                                    }
                                }
                            }
                            catch (Exception )
                            {
                            }
                        }

                    }
                    else 
                    {
                        // A null or empty member list means the id is treated as a user, exactly
                        // as in the directory branch.
                        List <FileSysUser> groupMem = m_User.GetFileSysUserInGroup(parts[0]);

                        if (groupMem == null || groupMem.Count == 0)
                        {
                            if (string.IsNullOrEmpty(newPermission) == false)
                                newPermission += ";";

                            newPermission += perms;

                            try
                            {
                                string userInfo = GetUserSid(parts[0]);
                                if (!string.IsNullOrEmpty(userInfo))
                                {
                                    string[] sidEmails = userInfo.Split('\n');
                                    if (sidEmails.Length == 2)
                                    {
                                        newPermission += "," + sidEmails[0] + "," + sidEmails[1];
                                    }
                                }
                            }
                            catch (Exception )
                            {
                            }
                        }
                        else
                        {
                            // Example: "g1,true,true,false,false" with AD members u1 (SID S1,
                            // e-mail e1) and u2 (no SID, e-mail e2) becomes
                            // "g1,true,true,false,false,g1,g1;u1,true,true,false,false,S1,e1;u2,true,true,false,false,*,e2".
                            // Each AD member inherits the group's four flags, and members that are
                            // not AD users are left out.
                            if (string.IsNullOrEmpty(newPermission) == false)
                                newPermission += ";";

                            newPermission += perms;
                            newPermission += "," + parts[0] + "," + parts[0];

                            foreach (FileSysUser u in groupMem)
                            {
                                //localgroup can have non-domain users
                                try
                                {
                                    if (u.IsADUser == true)
                                    {
                                        // Writes "*" into the member object itself, not only into
                                        // the output string.
                                        if (string.IsNullOrEmpty(u.Sid))
                                            u.Sid = "*";

                                        if (string.IsNullOrEmpty(newPermission) == false)
                                            newPermission += ";";

                                        if (string.IsNullOrEmpty(u.Sid) == true)
                                            u.Sid = "*";

                                        newPermission += u.UserId + "," + parts[1] + "," + parts[2] + "," + parts[3] + "," + parts[4] +
                                                "," + u.Sid + "," + u.UserEmail;
                                    }
                                }
                                catch (Exception )
                                {
                                }
                            }
                        }
                    }
                }

                FolderAcls x = new FolderAcls();
                x.Location = fa.Location;
                x.m_PemStr = newPermission;
                m_ExpandedFolderPermissions.Add(x);
            }
        }

        /// <summary>
        /// Each setting name is used as the location as stored. Its value is parsed into FolderACL
        /// flags, where a field is true only if it equals "true" ignoring case, and is also kept
        /// verbatim in m_PemStr. Entries are appended without removing earlier ones and without
        /// clearing the expanded cache.
        /// </summary>
        public void LoadInitialPermissions()
        {
            List<NamedValue> matchedList = ClusterSettings.GetUserSettings(UserId, "folder_acls");

            if (matchedList == null || matchedList.Count == 0)
                return;

            foreach (NamedValue nv in matchedList)
            {
                string path = nv.Name;
                string strAcls = nv.Value;

                List<FolderACL> aclsList = new List<FolderACL>();
                string[] splitAcls = strAcls.Split(';');
                foreach (string perms in splitAcls)
                {
                    string[] parts = perms.Split(',');

                    if (parts.Length < 5)
                        continue;

                    FolderACL acl = new FolderACL();
                    acl.UserId = parts[0];

                    acl.CanList = (string.Compare(parts[1], "true", true) == 0);
                    acl.CanRead = (string.Compare(parts[2], "true", true) == 0);
                    acl.CanWrite = (string.Compare(parts[3], "true", true) == 0);
                    acl.CanDelete = (string.Compare(parts[4], "true", true) == 0);

                    aclsList.Add(acl);
                }

                FolderAcls x = new FolderAcls();
                x.m_Acls = aclsList;
                x.m_Location = path;
                x.m_PemStr = strAcls;
                FolderPermissions.Add(x);
            }
        }

        /// <summary>
        /// Writes the setting first and changes memory only if that store call succeeds. A null or
        /// empty Permissions deletes both the folder's setting and its in-memory entry. One leading
        /// '/' is stripped, so "/docs/a" is stored as "docs/a".
        /// </summary>
        public bool SetFolderPermission(string path, string Permissions)
        {
            bool addRetVal = false;

            if (path.StartsWith("/") == true)
                path = path.Substring(1);

            if (string.IsNullOrEmpty(Permissions))
            {
                addRetVal = ClusterSettings.DeleteUserSetting(UserId, path, "folder_acls", null);
            }
            else
            {
                addRetVal = ClusterSettings.AddOrUpdateUserSetting(UserId, path, Permissions, "folder_acls");
            }

            if (false == addRetVal)
                return false;


            List<FolderACL> aclsList = new List<FolderACL>();
            // Permissions is null on the delete path; "" splits into one empty entry, which the
            // length check skips, giving an empty list.
            string[] splitAcls = (Permissions ?? "").Split(';');
            foreach (string perms in splitAcls)
            {
                string[] parts = perms.Split(',');
                if (parts.Length < 5)
                    continue;

                FolderACL acl = new FolderACL();
                acl.UserId = parts[0];

                acl.CanList = (string.Compare(parts[1], "true", true) == 0);
                acl.CanRead = (string.Compare(parts[2], "true", true) == 0);
                acl.CanWrite = (string.Compare(parts[3], "true", true) == 0);
                acl.CanDelete = (string.Compare(parts[4], "true", true) == 0);

                aclsList.Add(acl);
            }

            // The location match ignores case, and only the first matching entry is updated or
            // removed.
            lock (CACHE_LOCK)
            {
            foreach (FolderAcls x in FolderPermissions)
            {
                if (string.Compare(x.m_Location, path, true) == 0)
                {
                    if (false == string.IsNullOrEmpty(Permissions))
                    {
                        x.m_Acls = aclsList;
                        x.m_PemStr = Permissions;
                    }
                    else
                    {
                        // Removing inside the foreach works only because the method returns right
                        // after; advancing the enumerator over the changed list would throw
                        // InvalidOperationException.
                        FolderPermissions.Remove(x);
                    }

                    m_ExpandedFolderPermissions = null;
                    m_ExpandedFolderPermissionsEx = null;

                    return true;
                }
            }

            // When no entry matched, a non-empty Permissions adds a new one. A delete for an
            // unknown path changes nothing here but still clears the caches.
            if (false == string.IsNullOrEmpty(Permissions))
            {
                FolderAcls f = new FolderAcls();
                f.m_Acls = aclsList;
                f.m_Location = path;
                f.m_PemStr = Permissions;
                FolderPermissions.Add(f);
            }

            m_ExpandedFolderPermissions = null;
            m_ExpandedFolderPermissionsEx = null;
            }

            return true;
        }

        private readonly object CACHE_LOCK = new object();


        /// <summary>
        /// Picks the entry with the longest location that is a case-insensitive prefix of the path
        /// and ends at a '/' or at the end of the path. With "docs" and "docs/team" stored,
        /// "/docs/team/x" is trimmed to "docs/team/x"; both locations match, and "docs/team" wins.
        /// "docsold" does not match "docs", because the remainder "old" does not start with '/'.
        /// Returns null when nothing matches.
        /// </summary>
        public FolderAcls GetFolderPermission(string path)
        {
            FolderAcls result = null;
            int maxlen = 0;

            if (path.StartsWith("/") == true)
                path = path.Substring(1);

            lock (CACHE_LOCK)
            {
            foreach (FolderAcls fa in this.FolderPermissions)
            {
                int index = path.IndexOf(fa.m_Location);

                if (string.Compare(fa.m_Location, 0, path, 0, fa.m_Location.Length, true) == 0)
                {
                    if (fa.m_Location.Length != path.Length)
                    {
                        string notMatchedPart = path.Substring(fa.m_Location.Length);
                        if (notMatchedPart.StartsWith("/") == false)
                            continue;
                    }

                    if (fa.m_Location.Length > maxlen)
                    {
                        maxlen = fa.m_Location.Length;
                        result = fa;
                    }
                }
            }
            }

            return result;
        }
    }
}
