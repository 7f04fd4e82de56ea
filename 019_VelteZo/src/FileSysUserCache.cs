/*
 * Keeps one in-memory object per user or per domain, loaded on first use from the user store and
 * cluster settings, and reloaded once a configuration-change stamp for the user or its domain is
 * newer than the copy. A request path is resolved through the user's copy: its first part may name
 * a team folder or a received share, held in case-insensitive lists built on first use, and
 * otherwise it lands in the user's home storage. The domain's folder permissions then narrow read
 * and write rights. The resolved descriptor feeds the upload step, which refuses a repeat of a
 * large new upload, opens a storage session and builds the outgoing requests. Changes raise
 * counters and reach the domain's subscription and change-log managers, while the refresh methods
 * and Invalidate flush or reload cached copies.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Web;


using Result = user.Result;
using GladUserMgr = user.GladUserMgr;

namespace VelteZo
{
    /// <summary>
    /// Per-user state, or per-domain state when IsDomainEntry is set, built by FileSysUserCache.
    /// Lock and Unlock guard the upload ring and the root-item lists; the name cache has its own
    /// lock.
    /// </summary>
    public class FileSysUser
    {
        /// <summary>
        /// Team folders the user can reach, keyed by name. LoadRootItems replaces this with a
        /// case-insensitive dictionary, so lookups after the first load ignore case.
        /// </summary>
        public Dictionary<string, FileSysObjectDescriptor> RootItemList = new Dictionary<string, FileSysObjectDescriptor>();
        /// <summary>
        /// Shares received from other domains. These are checked after RootItemList, so a team
        /// folder wins when both have the same name.
        /// </summary>
        public Dictionary<string, FileSysObjectDescriptor> RecvItemList = new Dictionary<string, FileSysObjectDescriptor>();

        /// <summary>
        /// Quota and usage come from the user store; loading and RefreshUserQuota set both
        /// StorageUsedDB and StorageUsed to the stored value.
        /// </summary>
        public long StorageQuota = 0;
        public long StorageUsedDB = 0;
        public long StorageUsed = 0;

        public bool Initialized = false;

        public bool IsAdmin = false;
        /// <summary>
        /// Starts true, so the first GetStorageDescriptor on a new copy builds the root-item lists;
        /// LoadRootItems clears it.
        /// </summary>
        public bool RootItemDirty = true;

        public Guid UserId;
        public Guid DomainId = Guid.Empty;
        /// <summary>
        /// For a domain entry, UserId and DomainId are the same id, and Initialize creates the
        /// group, permission, team and subscription managers on it.
        /// </summary>
        public bool IsDomainEntry = false;
        /// <summary>
        /// Bumped by FireDomainNotification for each change this user makes; on a domain entry it
        /// is also bumped for each change made by one of its users.
        /// </summary>
        public long OverallChangeVer = Environment.TickCount;
        /// <summary>
        /// Replaced by the load time in ticks. ConfigChanged treats the copy as stale once a stored
        /// TeamConfigChanged stamp exceeds it.
        /// </summary>
        public long ConfigChangeVer = Environment.TickCount;

        public string UserFullName = "";
        public string UserEmail = "";

        public string Sid = "*";
        public bool IsADUser = false;
        
        public user.VelteZoDescriptor HomeStorageGsd;
        public bool IsDeleted = false;

        /// <summary>
        /// Ring of the last five paths recorded by isDupUploadFile. Index is the next slot to
        /// overwrite, so once five paths are recorded, the oldest is replaced.
        /// </summary>
        private string[] PendingUploadList = new string[MaxUploadListCount];
        private int Index = 0;
        /// <summary>
        /// Ring capacity. The static initializer runs before any instance allocates its ring, so
        /// each ring has five slots.
        /// </summary>
        static int MaxUploadListCount = 5;

        public int VersionCount = 0;

        /// <summary>
        /// m_ChangeScore counts changes reported through this copy as a domain; m_SelfChangeScore
        /// counts changes made by this id itself.
        /// </summary>
        public long m_ChangeScore = 0;
        public long m_SelfChangeScore = 0;

        public DomainGroupMgr m_GroupMgr = null;

        public FolderPermissionManager m_PermissionMgr = null;
        public SubscriptionMgr m_SubscriptionMgr = null;
        public ChangeManager m_ChangeManager = null;
        public TeamFolderMgr m_TeamManager = null;

        /// <summary>
        /// Created only on domain entries (see Initialize). While it is null, SetUserName does
        /// nothing and GetUserName returns null.
        /// </summary>
        public Dictionary<string, string> m_UserNameCache = null;

        /// <summary>
        /// Refreshed on each cache hit in GetFileSysUserObject.
        /// </summary>
        public DateTime m_LastAccessTime = DateTime.Now;

        public bool m_AppendTeamFolder = true;

        private object NAME_CACHE_LOCK = null;

        /// <summary>
        /// Uses a Monitor on this object: it is reentrant on the same thread, and each Lock must be
        /// paired with an Unlock on that thread, as the try/finally callers do.
        /// </summary>
        public void Lock()
        {
            System.Threading.Monitor.Enter(this);
        }

        public void Unlock()
        {
            System.Threading.Monitor.Exit(this);
        }

        /// <summary>
        /// Any exception leaves the values read so far in place. A VersionCount setting that is
        /// present but not numeric sets VersionCount to 0, since TryParse writes 0 on failure.
        /// </summary>
        public void LoadGroupPolicy()
        {
            try
            {
                string vs = user.ClusterSettings.GetSingleUserSetting(UserId, "VersionCount@2", "group_policy");
                if(!string.IsNullOrEmpty(vs))
                    int.TryParse(vs, out VersionCount);

                string appendSetting = user.ClusterSettings.GetSingleUserSetting(UserId, "RemoveTeamFolderSuffix@4", "group_policy");
                // Only the value "true", in any case, removes the suffix; any other value keeps
                // the default.
                if(!string.IsNullOrEmpty(appendSetting) && string.Compare(appendSetting, "true", true) == 0)
                    m_AppendTeamFolder = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only domain entries get the group, permission, team and subscription managers and the
        /// name cache. Every copy gets a ChangeManager, which the refresh and invalidate paths use.
        /// </summary>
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

        /// <summary>
        /// Returns true when path is already in the ring, compared without case; otherwise, unless
        /// checkOnly is set, records the path and returns false. Only new files (OldSize 0) of at
        /// least 1 MiB take part: a 500 KB upload or an overwrite returns false and is not
        /// recorded. A path stays recorded until five later records have overwritten its slot.
        /// </summary>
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
                    // Example: with Index 4, the path goes into slot 4 and Index wraps to 0.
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

        /// <summary>
        /// Returns null for a non-domain copy, a missing group manager or an unknown group.
        /// Otherwise it returns the group's own member list object, so changes to the result affect
        /// the group.
        /// </summary>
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

        /// <summary>
        /// Like the other group lookups, this answers only on a domain entry and returns null on a
        /// user's copy; GetFolderRights is handed the domain's copy for this reason.
        /// </summary>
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

        /// <summary>
        /// The first name stored wins: a later call for the same id leaves the entry unchanged.
        /// </summary>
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

        /// <summary>
        /// Looks in the cache under its lock, then on a miss loads from the user store outside the
        /// lock and stores through SetUserName. Two threads that miss together both load, and the
        /// cache keeps whichever stored first. The name is built as first name, a space and last
        /// name, followed by the email in parentheses when there is one.
        /// </summary>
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
    /// <summary>
    /// The namespace server's users: each user (and each domain, as its domain entry) is loaded
    /// once with its home storage, quota and managers, and a path is resolved through it to the
    /// storage that holds it (home, team folder or a share received from another domain).
    /// </summary>
    public static class FileSysUserCache
    {
        /// <summary>
        /// Keyed by user id, or by domain id for domain entries. CACHE_LOCK guards only this
        /// dictionary, not the objects in it.
        /// </summary>
        static readonly Dictionary<Guid, FileSysUser> m_Users = new Dictionary<Guid, FileSysUser>();

        static readonly object CACHE_LOCK = new object();

        /// <summary>
        /// The snapshot is taken under the lock, so the refresh loops can call the user store
        /// without holding it while other threads add or drop copies.
        /// </summary>
        static List<FileSysUser> AllUsers()
        {
            lock (CACHE_LOCK)
                return new List<FileSysUser>(m_Users.Values);
        }

        /// <summary>
        /// The cached user, else the user (or domain entry) loaded from the user store; null for
        /// an id neither knows. A copy older than a configuration change of the user or its domain
        /// (GladCloudDomain.OnTeamConfigureChanged) is loaded anew.
        /// </summary>
        public static FileSysUser GetFileSysUserObject(Guid UserId)
        {
            // Guid.Empty never names a user here; Invalidate uses it to mean all users.
            if (UserId == Guid.Empty)
                return null;
            FileSysUser u;
            lock (CACHE_LOCK)
                m_Users.TryGetValue(UserId, out u);
            if (u != null && !ConfigChanged(u))
            {
                u.m_LastAccessTime = DateTime.Now;
                return u;
            }
            // A stale copy is dropped first, which flushes its change log and notices, and is then
            // loaded afresh like a miss.
            if (u != null)
                Invalidate(UserId);
            u = new FileSysUser();
            u.UserId = UserId;
            u.ConfigChangeVer = DateTime.UtcNow.Ticks;
            user.SingleUser su = GladUserMgr.GetUserObject(UserId);
            if (su != null)
            {
                u.DomainId = su.DomainId;
                u.IsAdmin = su.IsAdmin;
                u.IsDeleted = su.IsDeleted;
                u.UserFullName = su.FirstName + " " + su.LastName;
                u.UserEmail = su.Email;
                u.StorageQuota = su.Quota;
                u.StorageUsedDB = u.StorageUsed = su.QuotaUsed;
                // A root administrator's home storage is registered under the domain id rather
                // than under the user's own id.
                u.HomeStorageGsd = LoadHomeStorage(su.IsRootAdmin ? su.DomainId : UserId, su.DomainId);
            }
            else if (user.DB.xaf_get_users_by_domain(UserId).Rows.Count > 0)
            {
                u.IsDomainEntry = true;
                u.DomainId = UserId;
                u.HomeStorageGsd = LoadHomeStorage(UserId, UserId);
            }
            else
                return null;
            // Initialize and the loading above run outside CACHE_LOCK, so two threads may build
            // the same copy; the check below keeps whichever copy was stored first and drops the
            // other.
            u.Initialize();
            u.Initialized = true;
            lock (CACHE_LOCK)
            {
                FileSysUser old;
                if (m_Users.TryGetValue(UserId, out old))
                    return old;
                m_Users[UserId] = u;
            }
            return u;
        }

        /// <summary>Whether the user's or its domain's TeamConfigChanged stamp is newer than the copy.</summary>
        static bool ConfigChanged(FileSysUser u)
        {
            // A domain entry checks only its own stamp; a user checks its own and its domain's. A
            // missing or unparsable stamp counts as no change.
            foreach (Guid id in u.IsDomainEntry ? new[] { u.UserId } : new[] { u.UserId, u.DomainId })
            {
                long stamp;
                if (long.TryParse(user.ClusterSettings.GetSingleUserSetting(id, "TeamConfigChanged", "sys"), out stamp) && stamp > u.ConfigChangeVer)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The home storage registered for Owner. A registration without an endpoint (a sub-user's
        /// home folder) points into the domain's home storage.
        /// </summary>
        static user.VelteZoDescriptor LoadHomeStorage(Guid Owner, Guid DomainId)
        {
            // The owner's own registration is tried first, then the domain's sub-user storage
            // config; the result is null when neither is set.
            string xml = user.ClusterSettings.GetSingleUserSetting(Owner, user.Common.HomeStorageServiceString, user.Common.StorageDescriptorTag);
            if (xml == null)
                xml = user.GladCloudDomain.GetSubUserStorageConfig(DomainId);
            if (xml == null)
                return null;
            user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
            gsd.fromXml(xml);
            // Example: a domain Folder of "homes" and a user Folder of "u1" give Folder
            // "homes/u1"; with an empty domain folder, the result is just "u1". The merged
            // descriptor is reparsed from toXml, so it is built from the combined settings.
            if (string.IsNullOrEmpty(gsd.Endpoint) && Owner != DomainId)
            {
                string domainXml = user.GladCloudDomain.GetSubUserStorageConfig(DomainId);
                if (domainXml == null)
                    return null;
                user.VelteZoDescriptor home = new user.VelteZoDescriptor();
                home.fromXml(domainXml);
                home.Folder = string.IsNullOrEmpty(home.Folder) ? gsd.Folder : home.Folder + "/" + gsd.Folder;
                gsd = new user.VelteZoDescriptor();
                gsd.fromXml(home.toXml());
            }
            return gsd;
        }

        /// <summary>
        /// The user's root items that live in other storage: the team folders of the user's domain
        /// that the user may reach (RootItemList) and the shares received from other domains
        /// (RecvItemList), each keyed by its name.
        /// </summary>
        static void LoadRootItems(FileSysUser u)
        {
            // GetStorageDescriptor calls this under the user's lock, so two requests do not build
            // the lists at the same time.
            if (!u.RootItemDirty)
                return;
            Dictionary<string, FileSysObjectDescriptor> team = new Dictionary<string, FileSysObjectDescriptor>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, FileSysObjectDescriptor> recv = new Dictionary<string, FileSysObjectDescriptor>(StringComparer.OrdinalIgnoreCase);
            // This may load the domain's copy. Without that copy or its team manager, the user has
            // no team folders.
            FileSysUser domain = GetFileSysUserObject(u.DomainId);
            List<user.ShareForSys> folders = domain == null || domain.m_TeamManager == null ? null : domain.m_TeamManager.GetPublishedFolderForUser(u.UserId);
            foreach (user.ShareForSys s in folders ?? new List<user.ShareForSys>())
                AddRootItem(team, s, FileSysObjectType.FSOT_TEAM_FOLDER);
            foreach (user.ShareForSys s in user.DB.xaf_enum_share_by_user(u.UserId))
                if (s.DomainId != u.DomainId && s.AllowDeny)
                    AddRootItem(recv, s, FileSysObjectType.FSOT_SHARE_FOLDER);
            u.RootItemList = team;
            u.RecvItemList = recv;
            u.RootItemDirty = false;
        }

        static void AddRootItem(Dictionary<string, FileSysObjectDescriptor> list, user.ShareForSys s, FileSysObjectType type)
        {
            // The item points into the publisher's home storage. It is skipped when the publisher
            // can't be loaded or has no home storage, or when a share of the same name, in any
            // case, is already listed, so the first one wins.
            FileSysUser publisher = GetFileSysUserObject(s.PublisherId);
            if (publisher == null || publisher.HomeStorageGsd == null || list.ContainsKey(s.ShareName))
                return;
            FileSysObjectDescriptor item = new FileSysObjectDescriptor();
            item.Gsd = publisher.HomeStorageGsd;
            item.FSOTType = type;
            item.UserId = s.PublisherId;
            item.Name = s.ShareName;
            // Slashes are trimmed so the key joins with "/" in GetStorageDescriptor; a null Dir
            // gives "", the root of the publisher's storage.
            item.Key = (s.Dir ?? "").Trim('/');
            item.CanRead = s.CanRead;
            item.CanWrite = s.CanWrite;
            item.CanShare = s.CanShare;
            list[s.ShareName] = item;
        }

        /// <summary>
        /// Resolves Path for the user the ticket names. The first path part names a team folder or
        /// a received share when one has that name; otherwise the path is in the user's home
        /// storage. Null when the ticket names no user or the path's storage is not set up.
        /// </summary>
        public static FileSysObjectDescriptor GetStorageDescriptor(string Path, string Ticket, bool ForWrite)
        {
            // Resolves nothing when the ticket yields Guid.Empty or a user unknown to the store,
            // or when the user is deleted.
            FileSysUser u = GetFileSysUserObject(user.AccessTicket.GetUserGuidByIdentityTicket(Ticket).Guid);
            if (u == null || u.IsDeleted)
                return null;
            // Example: "/Team/a/b.txt" trims to "Team/a/b.txt", giving first "Team" and rest
            // "a/b.txt". A path with no slash is all first part, and rest is empty.
            string path = (Path ?? "").Trim('/');
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? "" : path.Substring(slash + 1);

            FileSysObjectDescriptor fsd = new FileSysObjectDescriptor();
            fsd.UserId = fsd.ResolvedUserId = u.UserId;
            fsd.ResolvedDomainId = u.DomainId;
            fsd.ResolvedGsdHome = u.HomeStorageGsd;
            // Name keeps the user's whole trimmed path, which isDupUploadFile and
            // FireDomainNotification use; ResolvedPath is the path inside the resolved storage.
            fsd.Name = path;

            FileSysObjectDescriptor item = null;
            u.Lock();
            try
            {
                LoadRootItems(u);
                // Team folders are tried before received shares; an empty path skips both and goes
                // to home storage.
                if (first.Length > 0 && !u.RootItemList.TryGetValue(first, out item))
                    u.RecvItemList.TryGetValue(first, out item);
            }
            finally
            {
                u.Unlock();
            }
            if (item != null)
            {
                // Rights come only from the item, and ResolvedUserId becomes the publisher's id.
                fsd.ResolvedGsd = item.Gsd;
                fsd.ResolvedUserId = item.UserId;
                // Example: Key "proj/docs" with rest "a/b.txt" gives "proj/docs/a/b.txt"; an empty
                // rest gives the key itself, and an empty key gives rest alone.
                fsd.ResolvedPath = rest.Length == 0 ? item.Key : (item.Key.Length == 0 ? rest : item.Key + "/" + rest);
                fsd.ResolvedFSOTType = item.FSOTType;
                fsd.CanRead = item.CanRead;
                fsd.CanWrite = item.CanWrite;
                fsd.CanShare = item.CanShare;
            }
            else
            {
                if (u.HomeStorageGsd == null)
                    return null;
                fsd.ResolvedGsd = u.HomeStorageGsd;
                fsd.ResolvedPath = path;
                // An empty path is the home root; anything else is a folder or file inside home.
                fsd.ResolvedFSOTType = path.Length == 0 ? FileSysObjectType.FSOT_HOME_ROOT : FileSysObjectType.FSOT_HOME_FOLDER;
            }
            // A user without home storage, reaching a team folder, falls back to the resolved
            // storage as its home config.
            if (fsd.ResolvedGsdHome == null)
                fsd.ResolvedGsdHome = fsd.ResolvedGsd;
            // A folder permission of the user's domain narrows what a user who is not an
            // administrator may do under that folder.
            user.FolderACL acl = u.IsAdmin || u.IsDomainEntry ? null : GetFolderRights(GetFileSysUserObject(u.DomainId), u.UserId, path);
            if (acl != null)
            {
                fsd.CanRead &= acl.CanRead;
                fsd.CanWrite &= acl.CanWrite;
            }
            return fsd;
        }

        /// <summary>
        /// The rights that the domain's folder permission covering Path (its longest stored
        /// location) gives UserId, through entries naming the user or a group the user is in;
        /// null when no permission covers the path.
        /// </summary>
        public static user.FolderACL GetFolderRights(FileSysUser Domain, Guid UserId, string Path)
        {
            // A null domain, a missing permission manager or no covering permission all give null,
            // which GetStorageDescriptor treats as no restriction.
            user.FolderAcls fa = Domain == null || Domain.m_PermissionMgr == null ? null : Domain.m_PermissionMgr.GetFolderPermission(Path ?? "");
            if (fa == null)
                return null;
            // Guid strings are compared without case against entry ids, so ids stored in either
            // case match.
            user.FolderACL rights = new user.FolderACL { UserId = UserId.ToString() };
            List<FileSysGroup> groups = Domain.GetRawGroupsUserBelongsTo(UserId) ?? new List<FileSysGroup>();
            foreach (user.FolderACL a in fa.m_Acls ?? new List<user.FolderACL>())
            {
                // An entry counts when it names the user or one of the user's raw groups. Each
                // right is OR-ed, so, for example, a user entry granting read and a group entry
                // granting write give read and write.
                if (string.Compare(a.UserId, rights.UserId, true) != 0 && !groups.Exists(g => string.Compare(g.GroupId, a.UserId, true) == 0))
                    continue;
                rights.CanList |= a.CanList;
                rights.CanRead |= a.CanRead;
                rights.CanWrite |= a.CanWrite;
                rights.CanDelete |= a.CanDelete;
            }
            return rights;
        }

        /// <summary>
        /// Opens the upload session for Path in the storage it resolves to and builds the request
        /// that carries the file there (and the change-log request, when the session signs one).
        /// Null when the session failed, or asks for another step (ur tells which).
        /// </summary>
        public static WebRequest CreateStorageUploadRequest(HttpContext Context, string Token, string Path, long TotalSize,
            out WebRequest ChangeLogRequest, out byte[] ChangeLogBytes, out user.UploadResult ur, out FileSysObjectDescriptor fsd)
        {
            ChangeLogRequest = null;
            ChangeLogBytes = null;
            ur = new user.UploadResult();
            // Null means no user or no usable storage, and it is reported as an incomplete storage
            // configuration.
            fsd = GetStorageDescriptor(Path, Token, true);
            if (fsd == null)
            {
                ur.Reason = user.FAILED_REASON.STORAGE_CONFIG_NOT_COMPLETED.ToString("f");
                return null;
            }
            if (!fsd.CanWrite)
            {
                ur.Reason = user.FAILED_REASON.ACCESS_DENIED_WRITE.ToString("f");
                return null;
            }
            WcfClientLibStorage client = new WcfClientLibStorage(Token, fsd.ResolvedGsd.RawXml, fsd.ResolvedDomainId);
            client.x_glad_homeconfig = fsd.ResolvedGsdHome.RawXml;
            // The size comes first from a value placed in Context.Items, then from the request
            // header, then from TotalSize. The original size has no fallback, so when it is absent
            // it parses as 0 and the upload counts as a new file.
            client.x_glad_size = (Context.Items["x-glad-size"] as string) ?? Context.Request.Headers["x-glad-size"] ?? TotalSize.ToString();
            client.x_glad_original_size = (Context.Items["x-glad-original-size"] as string) ?? Context.Request.Headers["x-glad-original-size"];
            long newSize = 0, oldSize = 0;
            long.TryParse(client.x_glad_size, out newSize);
            long.TryParse(client.x_glad_original_size, out oldSize);
            // Recorded against the caller's own copy using the whole user path, so a second large
            // new upload of the same path is refused while the first is still in the ring.
            if (GetFileSysUserObject(fsd.UserId).isDupUploadFile(fsd.Name, newSize, oldSize, false))
            {
                ur.Reason = user.FAILED_REASON.OPERATION_NOT_ALLOWED.ToString("f");
                return null;
            }
            // ur is replaced by the session's result, which the caller reads when this method
            // returns null.
            ur = client.Storage_CreateUploadSession(fsd.ResolvedPath, "namespace");
            // && binds tighter than ||: this fails on an unsuccessful session, or when the session
            // gives neither a URL nor parameters.
            if (!ur.Success || string.IsNullOrEmpty(ur.Url) && ur.Para == null)
                return null;

            string uri = ur.Url, changeLogUri = null, changeLog = null;
            // A "url" parameter overrides ur.Url; parameter names match without case.
            foreach (user.NamedValue nv in ur.Para ?? new List<user.NamedValue>())
            {
                if (string.Compare(nv.Name, "url", true) == 0) uri = nv.Value;
                else if (string.Compare(nv.Name, "SignedChangeLogUri", true) == 0) changeLogUri = nv.Value;
                else if (string.Compare(nv.Name, "ChangeLog", true) == 0) changeLog = nv.Value;
            }
            // Multipart and post-to-URL sessions, and any session with no URL, are left to the
            // caller with ur set.
            if (string.IsNullOrEmpty(uri) || ur.NextStep == user.NEXT_STEP.MULTIPART.ToString("f") || ur.NextStep == user.NEXT_STEP.POST_TO_URL.ToString("f"))
                return null;

            WebRequest req = WebRequest.Create(uri);
            req.ContentType = "";
            // Only an explicit "POST" is kept; any other method becomes PUT. ContentLength is
            // TotalSize, so the caller must write exactly that many bytes.
            req.Method = ur.Method == "POST" ? "POST" : "PUT";
            req.ContentLength = TotalSize;
            SetHeaders(req, ur.Meta);
            if (!string.IsNullOrEmpty(changeLogUri))
            {
                // The change-log body is the UTF-8 form of the tab-separated prefix followed by
                // the session's ChangeLog text; a missing ChangeLog leaves only the prefix.
                ChangeLogBytes = System.Text.Encoding.UTF8.GetBytes("Web\tweb\t" + changeLog);
                ChangeLogRequest = WebRequest.Create(changeLogUri);
                ChangeLogRequest.ContentType = "";
                ChangeLogRequest.Method = "PUT";
                ChangeLogRequest.ContentLength = ChangeLogBytes.Length;
                // Headers for the signed change-log request come from SignedMeta, not Meta.
                SetHeaders(ChangeLogRequest, ur.SignedMeta);
            }
            return req;
        }

        /// <summary>
        /// Sets the headers a session names; an empty or "null" value removes the header.
        /// </summary>
        static void SetHeaders(WebRequest req, List<user.NamedValue> Meta)
        {
            foreach (user.NamedValue nv in Meta ?? new List<user.NamedValue>())
            {
                // For HttpWebRequest, Content-Type is a restricted header that is set through its
                // property, and removing a restricted header throws, hence the empty catch.
                bool remove = string.IsNullOrEmpty(nv.Value) || string.Compare(nv.Value, "null", true) == 0;
                if (string.Compare(nv.Name, "Content-Type", true) == 0)
                    req.ContentType = remove ? "" : nv.Value;
                else if (remove)
                {
                    try { req.Headers.Remove(nv.Name); }
                    catch (Exception) { }
                }
                else
                    req.Headers[nv.Name] = nv.Value;
            }
        }

        /// <summary>
        /// A change made by UserId: the user's change version moves on, and the user's domain
        /// tells the folder's subscribers and logs it.
        /// </summary>
        public static void FireDomainNotification(Guid UserId, user.FileSysOperationType OpType, FileSysObjectDescriptor fsd, string Desc)
        {
            FileSysUser u = GetFileSysUserObject(UserId);
            if (u == null)
                return;
            // Interlocked, since uploads on different requests may report changes to the same copy
            // at once.
            System.Threading.Interlocked.Increment(ref u.OverallChangeVer);
            System.Threading.Interlocked.Increment(ref u.m_SelfChangeScore);
            // Name, the user's whole path, is preferred over ResolvedPath; a null fsd gives an
            // empty target.
            string target = fsd == null ? "" : (fsd.Name ?? fsd.ResolvedPath ?? "");
            FileSysUser domain = u.IsDomainEntry ? u : GetFileSysUserObject(u.DomainId);
            if (domain == null)
                return;
            System.Threading.Interlocked.Increment(ref domain.m_ChangeScore);
            // When a domain entry acts itself, domain is u, and its version was already bumped
            // above.
            if (domain != u)
                System.Threading.Interlocked.Increment(ref domain.OverallChangeVer);
            // Subscribers and the change log live on the domain entry, so a user's change reaches
            // them through its domain's copy.
            if (domain.m_SubscriptionMgr != null)
                domain.m_SubscriptionMgr.FireNotification(UserId, OpType, target, Desc);
            if (domain.m_ChangeManager != null)
                domain.m_ChangeManager.AddChangeLogEntry(UserId, OpType, target, Desc);
        }

        /// <summary>
        /// Reads each cached user's quota and usage again from the user store.
        /// </summary>
        public static void RefreshUserQuota()
        {
            foreach (FileSysUser u in AllUsers())
            {
                // Domain entries carry no quota; a failed or empty query leaves the old values.
                if (u.IsDomainEntry)
                    continue;
                user.QuotaResult q = user.DB.xaf_get_quota_by_user(u.UserId);
                if (q == null || !q.Success)
                    continue;
                // Usage in memory is reset to the stored value, dropping any locally counted
                // usage.
                u.StorageQuota = q.Quota;
                u.StorageUsedDB = u.StorageUsed = q.Used;
            }
        }

        /// <summary>
        /// Drops the expired changes each domain keeps for polling and mails the pending
        /// notifications.
        /// </summary>
        public static void RefreshChanges()
        {
            foreach (FileSysUser u in AllUsers())
            {
                // Only domain entries have a subscription manager, while every copy has a change
                // manager.
                if (u.m_SubscriptionMgr != null)
                    u.m_SubscriptionMgr.PurgeExpiredChanges();
                if (u.m_ChangeManager != null)
                    u.m_ChangeManager.SendNotification();
            }
        }

        /// <summary>
        /// Writes each cached user's pending change-log lines to its storage.
        /// </summary>
        public static void RefreshChangeLog()
        {
            foreach (FileSysUser u in AllUsers())
                if (u.m_ChangeManager != null)
                    u.m_ChangeManager.WriteChangeLog();
        }

        /// <summary>
        /// Forgets the cached user (all users when Guid.Empty), so the next call loads it anew.
        /// The change-log lines and notices the forgotten copies hold are written and sent.
        /// </summary>
        public static void Invalidate(Guid UserId)
        {
            // Copies are removed under the lock and flushed after it is released, so slow writes
            // don't block cache lookups.
            List<FileSysUser> dropped = new List<FileSysUser>();
            lock (CACHE_LOCK)
            {
                FileSysUser u;
                if (UserId == Guid.Empty)
                    dropped.AddRange(m_Users.Values);
                else if (m_Users.TryGetValue(UserId, out u))
                    dropped.Add(u);
                foreach (FileSysUser d in dropped)
                    m_Users.Remove(d.UserId);
            }
            foreach (FileSysUser u in dropped)
            {
                if (u.m_ChangeManager == null)
                    continue;
                // A failure while flushing one copy is swallowed, so the remaining copies are
                // still flushed.
                try
                {
                    u.m_ChangeManager.WriteChangeLog();
                    u.m_ChangeManager.SendNotification();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
