/*
 * Keeps one user's folder subscriptions both in memory and in cluster settings under the
 * "folder_subscription" category, along with a short-lived list of change notifications. Set and
 * Del write to the store first and change the in-memory list only if that write succeeds.
 * FireNotification adds each event to this manager's change list and, except for removals,
 * forwards it to every subscriber whose folder path is a prefix of the target. GetChanges reads
 * that list by index, and PurgeExpiredChanges drops entries older than 15 minutes. Only m_Changes
 * is guarded by CHANGE_LOCK; Subscripts is read and changed without a lock.
 */
namespace VelteZo
{
    using System;
    using System.Collections.Generic;

    public class SubscriptionMgr
    {
        /// <summary>
        /// Each entry holds a path with no leading slash and the subscriber's id as a string.
        /// </summary>
        public List<SubsciptionInfo> Subscripts = new List<SubsciptionInfo>();

        /// <summary>
        /// Owner whose settings store holds the subscriptions; it must be set before any call that
        /// reaches the store.
        /// </summary>
        public System.Guid UserId;

        public void LoadInitialSubscriptions()
        {
            // Each stored setting is named "path|subscriberId", and its value is the subscriber
            // id.
            List<user.NamedValue> nvs = user.ClusterSettings.GetUserSettings(UserId, "folder_subscription");

            if ((nvs == null) || (nvs.Count == 0))
                return;

            foreach (user.NamedValue n in nvs)
            {
                string Name = n.Name;
                string Value = n.Value;

                // Keeps only the text before the first '|', so "docs/a|x" gives "docs/a"; a name
                // with no '|' is kept whole.
                int indexFirstAt = Name.IndexOf('|');

                if (indexFirstAt != -1)
                {
                    Name = Name.Substring(0, indexFirstAt);
                }


                SubsciptionInfo s = new SubsciptionInfo();
                s.m_Path = Name;
                // The subscriber id comes from the value, not the name; duplicate settings are not
                // filtered here.
                s.m_UserId = Value.ToString();

                this.Subscripts.Add(s);
            }
        }


        /// <summary>
        /// One leading slash is removed so "/docs" and "docs" map to the same key, for example
        /// "docs|&lt;id&gt;".
        /// </summary>
        public bool SetFolderSubscription(string path, System.Guid IncomeUserId)
        {            
            if (path.StartsWith("/"))
                path = path.Substring(1);

            bool IsOK = false;

            IsOK = user.ClusterSettings.AddOrUpdateUserSetting(UserId, path + "|" + IncomeUserId.ToString(), IncomeUserId.ToString(), "folder_subscription");

            // A failed store write returns false and leaves Subscripts unchanged.
            if (!IsOK)
                return false;
   
            foreach (SubsciptionInfo s in this.Subscripts)
            {
                // Case-insensitive match, so subscribing twice returns true without adding a
                // second entry.
                if ((string.Compare(s.m_UserId, IncomeUserId.ToString(), true) == 0) && (string.Compare(s.m_Path, path, true) == 0))
                    return true;
            }

            SubsciptionInfo sn = new SubsciptionInfo();
              sn.m_Path = path;
              sn.m_UserId = IncomeUserId.ToString();

            Subscripts.Add(sn);
            return true;
        }

        public bool DelFolderSubscription(string path, System.Guid IncomeUserId)
        {
            if (path.StartsWith("/"))
                path = path.Substring(1);

            // Deletes both the bare path key and the "path|id" key; the call fails only when both
            // deletions fail.
            bool IsOK1 = user.ClusterSettings.DeleteUserSetting(UserId, path, "folder_subscription", IncomeUserId.ToString()); 
            bool IsOK2 = user.ClusterSettings.DeleteUserSetting(UserId, path + "|" + IncomeUserId.ToString(), "folder_subscription", IncomeUserId.ToString());            

            if (!IsOK1)
            {
                if (!IsOK2)
                    return false;
            }

            foreach (SubsciptionInfo s in this.Subscripts)
            {
                if ((string.Compare(s.m_UserId, IncomeUserId.ToString(), true) == 0) && (string.Compare(s.m_Path, path, true) == 0))
                {
                    // Returning right after Remove stops the foreach before it would use an
                    // enumerator the removal has invalidated.
                    Subscripts.Remove(s);
                    return true;
                }
            }

            // Still true when the store delete worked but no in-memory entry matched.
            return true;
        }

        public bool IsUserSubscribedToFolder(string path, System.Guid IncomeUserId)
        {
            if (path.StartsWith("/"))
                path = path.Substring(1);

            // Both the path and the id are compared case-insensitively.
            foreach (SubsciptionInfo s in this.Subscripts)
            {
                if ((string.Compare(s.m_UserId, IncomeUserId.ToString(), true) == 0) && (string.Compare(s.m_Path, path, true) == 0))
                {                    
                    return true;
                }
            }

            return false;
        }

        public void FireNotification(System.Guid OrigUserId, user.FileSysOperationType OpType, string Target, string Desc)
        {
            int index = -1;
            
            // Targets beginning with this fixed identifier are dropped without being recorded.
            if (Target.StartsWith("41ed6c26-d5f8-424f-a311-bb4ff88140e5"))
                return;

            //check if its a folder "_$$folder$$"
            if (-1 != Target.IndexOf("_$$folder$$"))
                return;

            user.FileSysNotification fsn = new user.FileSysNotification();

            fsn.OpType = OpType;
            fsn.Target = Target;
            fsn.Desc = Desc;
            fsn.OrigUserGuid = OrigUserId;

            

            // Removals go only into this manager's own change list, with an "Unknown" originator,
            // and are not forwarded to subscribers.
            if (OpType == user.FileSysOperationType.FSOP_REMOVE)
            {
                fsn.OrigUserId = "Unknown";
                AddChangeNotificationToChangesQ(fsn);            
            }
            else
            {
                FileSysUser origUser = FileSysUserCache.GetFileSysUserObject(OrigUserId);

                if (origUser == null)
                    fsn.OrigUserId = "Unknown";
                else
                    fsn.OrigUserId = origUser.UserFullName;

                // The same notification object is added here and handed to every matching
                // subscriber, so all of them share that one instance.
                AddChangeNotificationToChangesQ(fsn);            


                //lets look if a subscriber
                foreach (SubsciptionInfo s in this.Subscripts)
                {
                    // The match is case-sensitive, unlike the checks in SetFolderSubscription.
                    index = Target.StartsWith(s.m_Path) ? 0 : -1;

                    if (index == -1)
                        continue;

                    //if its about the same user skip
                    if (string.Compare(OrigUserId.ToString(), s.m_UserId, true) == 0)
                        continue;

                    // With path "docs", the target "docs/a.txt" leaves "/a.txt" and is forwarded,
                    // while "docsold/a.txt" leaves "old/a.txt" and is skipped.
                    string PathLeft = Target.Substring(s.m_Path.Length);

                    if ((!string.IsNullOrEmpty(PathLeft)) && (!PathLeft.StartsWith("/")))//if starts with "folderother", "NoStatring Slash is a Difference"
                        continue;

                    // A stored id that is not a valid Guid makes this constructor throw
                    // FormatException, which escapes FireNotification.
                    FileSysUser destUser = FileSysUserCache.GetFileSysUserObject(new System.Guid(s.m_UserId));

                    if (destUser == null)
                        continue;


                    if (destUser.IsDeleted)
                        continue;

                    destUser.m_ChangeManager.AddNotificationToQ(fsn);
                }
            }
        }

        /// <summary>
        /// Serialises every access to m_Changes made from Add, Purge and GetChanges.
        /// </summary>
        readonly object CHANGE_LOCK = new object();
        public List<user.FileSysNotification> m_Changes = new List<user.FileSysNotification>();

        /// <summary>
        /// Runs under CHANGE_LOCK so concurrent adds cannot corrupt the list.
        /// </summary>
        public void AddChangeNotificationToChangesQ(user.FileSysNotification n)
        {
            // A read changes nothing and is left out of the change list.
            if (n.OpType == user.FileSysOperationType.FSOP_READ)
                return;
            lock (CHANGE_LOCK)
            {                             
                m_Changes.Add(n);
            }
        }

        /// <summary>
        /// Candidates are collected first and then removed, because removing inside the foreach
        /// would invalidate its enumerator. An entry 15.5 minutes old is dropped, while one exactly
        /// 15 minutes old is kept. Errors are swallowed.
        /// </summary>
        public void PurgeExpiredChanges()
        {
            List<user.FileSysNotification> ToRemove = new List<user.FileSysNotification>();

            try
            {
                lock (CHANGE_LOCK)
                {
                    foreach (user.FileSysNotification n in m_Changes)
                    {
                        TimeSpan tsp = DateTime.Now - n.TimeStamp;

                        if (tsp.TotalMinutes > 15)
                            ToRemove.Add(n);
                    }

                    foreach (user.FileSysNotification n in ToRemove)
                        m_Changes.Remove(n);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <param name="UserId"> Subscribed User</param>
        /// <param name="index"> Index</param>
        public List<user.FileSysNotification> GetChanges(System.Guid UserId, long index)
        {
            // Returns null, not an empty list, when nothing matches or an exception is caught, so
            // callers must check for null.
            List<user.FileSysNotification> ForUser = null;

            try
            {
                lock (CHANGE_LOCK)
                {
                    foreach (user.FileSysNotification n in m_Changes)
                    {
                        // The comparison is strictly greater, so an index of 7 returns entries 8
                        // and above; entries started by the caller itself are skipped.
                        if ((n.Index > index) && (UserId != n.OrigUserGuid))
                        {
                            if (ForUser == null)
                                ForUser = new List<user.FileSysNotification>();

                            ForUser.Add(n);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return ForUser;
        }
    }
}
