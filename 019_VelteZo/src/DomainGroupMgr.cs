/*
 * Answers which groups a user is in and looks groups up by id, from one of two sources picked per
 * domain in the constructor: group records kept in cluster user settings (default mode), or an
 * LDAP directory whose endpoint is stored encrypted in settings. Most lookups first call
 * LoadGroups, then branch on m_DefaultGroup. In default mode LoadGroups fills the in-memory lists
 * once per instance; in directory mode it only reads the endpoint. Directory groups are cached in
 * m_Groups by GetGroupFromDn and GetGroupFromGuid under CACHE_LOCK.
 */
using System;
using System.Collections.Generic;

using System.Web.SessionState;

using System.IO;
using System.Security.Permissions;
using System.Security.Principal;

using System.Runtime.InteropServices;

using System.Net.Mail;

using user;
using System.DirectoryServices;

using System.Text.RegularExpressions;

namespace VelteZo
{
    public class FileSysGroup : TallanorGroup
    {
        /// <summary>
        /// Filled only by LoadGroups, and only with members that FileSysUserCache finds and that
        /// are neither deleted nor non-AD users. It stays null when no member qualifies, and for
        /// groups built by LoadGroupsNoUser or read from the directory.
        /// </summary>
        public List<FileSysUser> m_UsersInGroup = null;
    }

    public class DomainGroupMgr
    {
        //Active Directory
        public string m_LDAPSvr = "";
        public string m_User = "";
        public string m_Pwd = "";
        /// <summary>
        /// Built from m_FDomain in LoadLDAPEndPoint; for example, "sales.local" gives
        /// "DC=sales,DC=local".
        /// </summary>
        public string m_Domain = "";
        public string m_FDomain = "";
        public string m_DomainId = "";
        //Group map
        public Dictionary<string, FileSysGroup> m_Groups = new Dictionary<string, FileSysGroup>();

        /// <summary>
        /// Set after either branch of LoadGroups, even when the endpoint could not be read, so
        /// loading is not retried on this instance.
        /// </summary>
        public bool m_GroupLoaded = false;
        public List<FileSysGroup> ExistingGroups = new List<FileSysGroup>();

        public bool m_GroupNoUserLoaded = false;
        public List<FileSysGroup> ExistingGroupsWithoutUser = new List<FileSysGroup>();

        /// <summary>
        /// True unless the domain's group_usermgr setting exists and differs from "default". The
        /// compare is case-sensitive, so "Default" selects directory mode. A failed read, including
        /// a DomainId that is not a GUID, leaves it true.
        /// </summary>
        public bool m_DefaultGroup = true;

        private readonly object CACHE_LOCK = new object();

       
        public DomainGroupMgr(string DomainId)
        {
            m_DomainId = DomainId;

            try
            {
                string val = user.ClusterSettings.GetSingleUserSetting(new Guid(DomainId), "group_usermgr", "ldap");

                if (string.IsNullOrEmpty(val) || string.Compare(val, "default") == 0)
                {
                }
                else
                    m_DefaultGroup = false;
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// In default mode membership is a substring test: the lowercased user GUID is looked for
        /// anywhere in each group's lowercased settings value. Returns null if groups did not load;
        /// in directory mode it returns whatever GetLDAPGroupsUserBelongsTo returns.
        /// </summary>
        public List<FileSysGroup> GetGroupsUserBelongsTo(Guid UserId)
        {
            LoadGroups();

            if (false == m_GroupLoaded)
                return null;

            if (m_DefaultGroup == false)
                return GetLDAPGroupsUserBelongsTo(UserId);

            List<FileSysGroup> result = new List<FileSysGroup>();

            string uid = UserId.ToString().ToLower();

            foreach (FileSysGroup g in this.ExistingGroups)
            {
                if (-1 != g.Users.IndexOf(uid))
                    result.Add(g);
            }

            return result;
        }

        /// <summary>
        /// Same test, but over ExistingGroupsWithoutUser, which LoadGroupsNoUser fills without
        /// per-member cache lookups. Directory mode still goes through GetLDAPGroupsUserBelongsTo,
        /// which calls LoadGroups.
        /// </summary>
        public List<FileSysGroup> GetRawGroupsUserBelongsTo(Guid UserId)
        {
            LoadGroupsNoUser();

            if (false == m_GroupNoUserLoaded)
                return null;

            if (m_DefaultGroup == false)
                return GetLDAPGroupsUserBelongsTo(UserId);

            List<FileSysGroup> result = new List<FileSysGroup>();

            string uid = UserId.ToString().ToLower();

            foreach (FileSysGroup g in this.ExistingGroupsWithoutUser)
            {
                if (-1 != g.Users.IndexOf(uid))
                    result.Add(g);
            }

            return result;
        }

        /// <summary>
        /// Default mode matches GroupId ignoring case. Directory mode treats GroupId as an object
        /// GUID and uses GetGroupFromGuid, which rejects objects that are not groups.
        /// </summary>
        public FileSysGroup GetGroupById(string GroupId)
        {
            LoadGroups();

            if (false == m_GroupLoaded)
                return null;

            if (m_DefaultGroup == false)
                return GetGroupFromGuid(GroupId);

            foreach (FileSysGroup g in this.ExistingGroups)
            {
                if (string.Compare(g.GroupId, GroupId, true) == 0)
                {
                    return g;
                }
            }

            return null;
        }

        /// <summary>
        /// Expects the decrypted setting to hold at least four newline-separated lines: server,
        /// bind user, password and dotted domain name. A missing, undecryptable or short setting
        /// returns false and leaves the fields untouched. The DC= parts are appended to m_Domain's
        /// current value; LoadGroups only calls this while m_GroupLoaded is false.
        /// </summary>
        private bool LoadLDAPEndPoint()
        {
            string str = null;

            try
            {
                string strEncr = user.ClusterSettings.GetSingleUserSetting(new Guid(m_DomainId), "ldap_endpoint", "ldap");

                if (string.IsNullOrEmpty(strEncr))
                    return false;

                str = user.AccessTicket.Decrypt(strEncr, 1);
            }
            catch (Exception )
            {
                return false;
            }

            string[] parts = str.Split('\n');

            if (parts.Length < 4)
                return false;

            m_LDAPSvr = parts[0];
            m_User = parts[1];
            m_Pwd = parts[2];

            m_FDomain = parts[3];
            string[] fdomComp = parts[3].Split('.');
            for (int i = 0; i < fdomComp.Length; i++)
            {
                if (false == string.IsNullOrEmpty(m_Domain))
                    m_Domain += ",";

                m_Domain += "DC=" + fdomComp[i];
            }

            return true;
        }

        /// <summary>
        /// In default mode each "group" setting becomes one FileSysGroup: the setting name is its
        /// GroupId, the value's first line (in its original case) is its GroupName, and the whole
        /// value, lowercased, goes into Users. Every line, the name line included, is then read as
        /// "userGuid,..."; lines with fewer than two comma fields are skipped, and a first field
        /// that is not a GUID throws inside the per-line try and is skipped.
        /// ExistingGroupsWithoutUser is replaced first, so groups from an earlier LoadGroupsNoUser
        /// are not doubled.
        /// </summary>
        public void LoadGroups()
        {
            if (true == m_GroupLoaded)
                return;

            if (m_DefaultGroup == true)
            {
                ExistingGroupsWithoutUser = new List<FileSysGroup>();

                List<NamedValue> matchedList = user.ClusterSettings.GetUserSettings(new Guid(m_DomainId), "group");

                if (matchedList != null)
                {
                    foreach (NamedValue nv in matchedList)
                    {
                        FileSysGroup group = new FileSysGroup();
                        string[] grp = nv.Value.Split('\n');

                        group.GroupId = nv.Name;
                        group.GroupName = grp[0];
                        group.Users = nv.Value.ToLower();

                        if (!string.IsNullOrEmpty(group.Users))
                        {
                            string[] users = group.Users.Split('\n');

                            foreach (string u in users)
                            {
                                try
                                {
                                    string[] userInfo = u.Split(',');
                                    if (userInfo.Length < 2)
                                        continue;

                                    FileSysUser fu = FileSysUserCache.GetFileSysUserObject(new Guid(userInfo[0]));

                                    if (fu == null || fu.IsDeleted || fu.IsADUser == false) 
                                        continue;

                                    if (group.m_UsersInGroup == null)
                                        group.m_UsersInGroup = new List<FileSysUser>();

                                    group.m_UsersInGroup.Add(fu);
                                }
                                catch (Exception )
                                {
                                }
                            }
                        }

                        ExistingGroups.Add(group);
                        ExistingGroupsWithoutUser.Add(group);
                    }
                }
            }
            else
            {
                LoadLDAPEndPoint();
            }
           
            m_GroupLoaded = true;
            m_GroupNoUserLoaded = true;
        }

        /// <summary>
        /// Builds the same group records as LoadGroups without resolving members. It leaves
        /// m_GroupLoaded false, so a later LoadGroups still runs and replaces this list.
        /// </summary>
        public void LoadGroupsNoUser()
        {
            if (false == m_GroupNoUserLoaded)
            {
                if (m_DefaultGroup == true)
                {
                    List<NamedValue> matchedList = user.ClusterSettings.GetUserSettings(new Guid(m_DomainId), "group");

                    if (matchedList != null)
                    {
                        foreach (NamedValue nv in matchedList)
                        {
                            FileSysGroup group = new FileSysGroup();
                            string[] grp = nv.Value.Split('\n');

                            group.GroupId = nv.Name;
                            group.GroupName = grp[0];
                            group.Users = nv.Value.ToLower();

                            ExistingGroupsWithoutUser.Add(group);
                        }
                    }
                }

                m_GroupNoUserLoaded = true;
            }
        }

        /// <summary>
        /// Binds to the user's directory object by GUID and resolves each DN in its memberOf values
        /// through GetGroupFromDn, skipping DNs that do not resolve. A user with no memberOf values
        /// gives an empty list; any exception gives null.
        /// </summary>
        public List<FileSysGroup> GetLDAPGroupsUserBelongsTo(Guid UserId)
        {
            LoadGroups();

            if (false == m_GroupLoaded)
                return null;

            List<FileSysGroup> grpOfUser = new List<FileSysGroup>();

            try
            {
                DirectoryEntry de = new DirectoryEntry("LDAP://" + m_LDAPSvr + "/<GUID=" + UserId.ToString() + ">",
                                            m_User, m_Pwd);
                string p2 = de.Properties["memberOf"].Value as string;
                int count = de.Properties["memberOf"].Count;

                for (int i = 0; i < count; i++)
                {
                    string username = null;
                    username = (string)de.Properties["memberOf"][i];

                    FileSysGroup g = GetGroupFromDn(username);
                    if (g != null)
                        grpOfUser.Add(g);
                }
            }
            catch (Exception )
            {
                return null;
            }

            return grpOfUser;
        }


        /// <summary>
        /// Returns the group's raw lowercased settings value, name line included, not a parsed
        /// list. ExistingGroups is filled only in default mode, so in directory mode this yields
        /// null.
        /// </summary>
        public string GetUsersInGroup(string GroupId)
        {
            LoadGroups();

            if (false == m_GroupLoaded)
                return null;

            foreach (FileSysGroup g in this.ExistingGroups)
            {
                if (string.Compare(g.GroupId, GroupId, true) == 0)
                {
                    return g.Users;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks the cache under CACHE_LOCK, queries the directory outside the lock, then adds the
        /// group only if no other caller added the DN meanwhile; a caller that loses that race
        /// still returns its own object. GroupId is the object's GUID string, not the DN. Any
        /// exception returns null and nothing is cached.
        /// </summary>
        public FileSysGroup GetGroupFromDn(string dn)
        {
            FileSysGroup group = null;

            try
            {
                lock (CACHE_LOCK)
                {
                    try
                    {
                        if (m_Groups.ContainsKey(dn))
                        {
                            group = m_Groups[dn];
                            return group;
                        }
                    }
                    catch (Exception )
                    {
                    }
                }

                DirectoryEntry de = new DirectoryEntry("LDAP://" + m_LDAPSvr + "/" + dn,
                                    m_User, m_Pwd);

                group = new FileSysGroup();
                group.GroupId = de.Guid.ToString();

                group.GroupName = de.Properties["sAMAccountName"].Value as string;

                lock (CACHE_LOCK)
                {
                    try
                    {
                        if (m_Groups.ContainsKey(dn) == false)
                        {
                            m_Groups.Add(dn, group);
                        }
                    }
                    catch (Exception )
                    {
                    }
                }

            }
            catch (Exception )
            {
                group = null;
            }

            return group;
        }

        /// <summary>
        /// Shares m_Groups with GetGroupFromDn but keys entries by the GUID string exactly as
        /// passed, so the same id in different letter case makes separate entries. Objects whose
        /// schema class is not "group" return null and are not cached. objectSid is converted to
        /// its string SID form; if that conversion fails, the group is still cached, just without a
        /// Sid from this step.
        /// </summary>
        public FileSysGroup GetGroupFromGuid(string grpid)
        {
            FileSysGroup group = null;

            try
            {
                lock (CACHE_LOCK)
                {
                    try
                    {
                        if (m_Groups.ContainsKey(grpid))
                        {
                            group = m_Groups[grpid];
                            return group;
                        }
                    }
                    catch (Exception )
                    {
                    }
                }

                DirectoryEntry de = new DirectoryEntry("LDAP://" + m_LDAPSvr + "/<GUID=" + grpid + ">",
                    m_User, m_Pwd);

                group = new FileSysGroup();
                group.GroupId = de.Guid.ToString();
                group.GroupName = de.Properties["sAMAccountName"].Value as string;

                if (string.Compare(de.SchemaClassName, "group") != 0)
                    return null;


                try
                {
                    byte[] sidbastry = de.Properties["objectSid"].Value as byte[];
                    SecurityIdentifier sid = new SecurityIdentifier(sidbastry, 0);
                    group.Sid = sid.ToString(); 
                }
                catch (Exception )
                {
                }

                lock (CACHE_LOCK)
                {
                    try
                    {
                        if (m_Groups.ContainsKey(grpid) == false)
                        {
                            m_Groups.Add(grpid, group);
                        }
                    }
                    catch (Exception )
                    {
                    }
                }

            }
            catch (Exception )
            {
                group = null;
            }

            return group;
        }
    }
}
