using System;
using System.Collections.Generic;
using System.Web;


using DataFormat = user.DataFormat;
using Result = user.Result;
using GladUserMgr = user.GladUserMgr;

namespace VelteZo
{
    public class FileSysUser
    {
        public Dictionary<string, FileSysObjectDescriptor> RootItemList = new Dictionary<string, FileSysObjectDescriptor>();
        public Dictionary<string, FileSysObjectDescriptor> RecvItemList = new Dictionary<string, FileSysObjectDescriptor>();

        public long StorageQuota = 0;
        public long StorageUsedDB = 0;
        public long StorageUsed = 0;

        public bool Initialized = false;

        public bool IsAdmin = false;
        public bool RootItemDirty = true;

        public Guid UserId;
        public Guid DomainId = Guid.Empty;
        public bool IsDomainEntry = false;
        public long OverallChangeVer = Environment.TickCount;
        public long ConfigChangeVer = Environment.TickCount;

        public string UserFullName = "";
        public string UserEmail = "";

        public string Sid = "*";
        public bool IsADUser = false;
        
        public user.VelteZoDescriptor HomeStorageGsd;
        public bool IsDeleted = false;

        private string[] PendingUploadList = new string[MaxUploadListCount];
        private int Index = 0;
        static int MaxUploadListCount = 5;

        public int VersionCount = 0;

        public long m_ChangeScore = 0;
        public long m_SelfChangeScore = 0;

        public DomainGroupMgr m_GroupMgr = null;

        public FolderPermissionManager m_PermissionMgr = null;
        public SubscriptionMgr m_SubscriptionMgr = null;
        public ChangeManager m_ChangeManager = null;
        public TeamFolderMgr m_TeamManager = null;

        public Dictionary<string, string> m_UserNameCache = null;

        public DateTime m_LastAccessTime = DateTime.Now;

        public bool m_AppendTeamFolder = true;

        private object NAME_CACHE_LOCK = null;

        public void Lock()
        {
            System.Threading.Monitor.Enter(this);
        }

        public void Unlock()
        {
            System.Threading.Monitor.Exit(this);
        }

        public void LoadGroupPolicy()
        {
            try
            {
                string vs = user.ClusterSettings.GetSingleUserSetting(UserId, "VersionCount@2", "group_policy");
                if(!string.IsNullOrEmpty(vs))
                    int.TryParse(vs, out VersionCount);

                string appendSetting = user.ClusterSettings.GetSingleUserSetting(UserId, "RemoveTeamFolderSuffix@4", "group_policy");
                if(!string.IsNullOrEmpty(appendSetting) && string.Compare(appendSetting, "true", true) == 0)
                    m_AppendTeamFolder = false;
            }
            catch (Exception)
            {
            }
        }

        public void Initialize()
        {
            if (IsDomainEntry)
            {
                m_GroupMgr = new DomainGroupMgr(UserId.ToString());

                m_PermissionMgr = new FolderPermissionManager();
                m_PermissionMgr.UserId = UserId;
                m_PermissionMgr.m_User = this;
                
                m_PermissionMgr.LoadInitialPermissions();

                m_TeamManager = new TeamFolderMgr(this);

                m_SubscriptionMgr = new SubscriptionMgr();
                m_SubscriptionMgr.UserId = UserId;
                m_SubscriptionMgr.LoadInitialSubscriptions();

                m_UserNameCache = new Dictionary<string, string>();
                NAME_CACHE_LOCK = new object();

                LoadGroupPolicy();
            }

            m_ChangeManager = new ChangeManager(this);
        }

        public bool isDupUploadFile(string path, long NewSize, long OldSize, bool checkOnly)
        {
            if (OldSize != 0)
                return false;

            if (NewSize < (1024 * 1024))
                return false;

            if (string.IsNullOrEmpty(path))
                return false;

            Lock();

            try
            {
                for (int i = 0; i < MaxUploadListCount; i++)
                {
                    if (string.IsNullOrEmpty(PendingUploadList[i]))
                    {
                        continue;
                    }

                    if (string.Compare(PendingUploadList[i], path, true) == 0)
                    {
                        return true;
                    }
                }

                if (checkOnly == false)
                {
                    PendingUploadList[Index] = path;
                    Index++;

                    if (Index == MaxUploadListCount)
                        Index = 0;
                }
            }
            finally
            {
                Unlock();
            }

            return false;
        }

        public List<FileSysUser> GetFileSysUserInGroup(string GroupId)
        {
            FileSysGroup group = null;

            if (!IsDomainEntry)
                return null;

            if (m_GroupMgr == null)
                return null;

            group = m_GroupMgr.GetGroupById(GroupId);

            if (group != null)
                return group.m_UsersInGroup;

            return null;
        }

        public string GetUsersInGroup(string GroupId)
        {
            if (!IsDomainEntry)
                return null;

            if (m_GroupMgr == null)
                return null;

            return m_GroupMgr.GetUsersInGroup(GroupId);
        }

        public List<FileSysGroup> GetGroupsUserBelongsTo(Guid UserId)
        {
            if (!IsDomainEntry)
                return null;

            if (m_GroupMgr == null)
                return null;

            return m_GroupMgr.GetGroupsUserBelongsTo(UserId);
        }

        public List<FileSysGroup> GetRawGroupsUserBelongsTo(Guid UserId)
        {
            if (!IsDomainEntry)
                return null;

            if (m_GroupMgr == null)
                return null;

            return m_GroupMgr.GetRawGroupsUserBelongsTo(UserId);
        }

        public void SetUserName(Guid UserId, string Name)
        {
            if (m_UserNameCache == null || NAME_CACHE_LOCK == null)
                return;

            lock (NAME_CACHE_LOCK)
            {
                if (m_UserNameCache.ContainsKey(UserId.ToString()))
                    return;

                m_UserNameCache[UserId.ToString()] = Name;
            }
        }

        public string GetUserName(Guid UserId)
        {
            if (m_UserNameCache == null || NAME_CACHE_LOCK == null)
                return null;

            lock (NAME_CACHE_LOCK)
            {
                if (m_UserNameCache.ContainsKey(UserId.ToString()))
                    return m_UserNameCache[UserId.ToString()];
            }

            user.SingleUser singleUser = GladUserMgr.GetUserObject(UserId);
            if (singleUser == null)
                return null;

            string userName = singleUser.FirstName + " " + singleUser.LastName;

            if (!string.IsNullOrEmpty(singleUser.Email))
            {
                userName = userName + " (" + singleUser.Email + ")";
            }

            SetUserName(UserId, userName);
            return userName;
        }
    }

    public class SubsciptionInfo
    {
        public string m_Path;
        public string m_UserId;
    }
}
