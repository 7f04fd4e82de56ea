/*
 * Keeps a process-wide cache of DBUser records keyed by the string form of the user GUID, and
 * every cache access in this class happens under CACHE_LOCK. GetDBUser serves users from the cache
 * and, on a miss, fetches the user and then caches it. The domain and load-balancing helpers build
 * on that lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using user;

namespace user
{
    public class DBUserCache
    {
        private static readonly Object CACHE_LOCK = new Object();

        public static Dictionary<String, DBUser> UserCache = new Dictionary<string, DBUser>();

        public static void SetDBUser(Guid UserId, DBUser User)
        {
            String Key = UserId.ToString();
            lock (CACHE_LOCK)
            {
                if(UserCache.ContainsKey(Key)){
                    UserCache.Remove(Key);
                }
                // Removing first means an existing entry is replaced instead of Add throwing on a
                // duplicate key.
                UserCache.Add(Key, User);
            }
        }

        public static DBUser GetDBUser(Guid UserId)
        {
            DBUser User = null;
            String Key = UserId.ToString();

            if (UserId == Guid.Empty) return null;

            lock (CACHE_LOCK)
            {
                if (UserCache.ContainsKey(Key))
                {
                    User = UserCache[Key];
                }
            }

            if (null == User)
            {
                // The fetch runs outside the lock, so two threads may fetch the same user at once.
                // A failed fetch yields null, which is not cached, so the next call retries.
                try
                {
                    User = DB.xaf_get_user_by_guid(UserId);
                    System.Diagnostics.Debug.WriteLine("Get User from db:"+Key);
                }
                catch (Exception){}
                if (null != User)
                {
                    lock (CACHE_LOCK)
                    {
                        // Keeps whichever entry was stored first and avoids a duplicate-key
                        // exception from Add.
                        if (!UserCache.ContainsKey(Key))
                        {
                            UserCache.Add(Key, User);
                        }
                    }
                }
            }
            return User;
        }

        public static Guid GetDomainId(Guid UserId)
        {
            DBUser User = GetDBUser(UserId);
            if (null != User) return User.DomainId;
            // Guid.Empty or an unknown user ends here.
            throw new Exception("User not found");
        }

        public static LoadbalanceInfo LoadBalanceByDomainViaUserId(Guid UserId,out Guid DomainId)
        {
            DBUser User = GetDBUser(UserId);
            DomainId = Guid.Empty;
            if (null == User)
            {
                return LoadBalancer.GetDefaultLBNode();
            }
            else
            {
                
                // Only users whose AssignedServer equals the marker, ignoring case, are balanced
                // by domain. All others get the default node, and DomainId stays Guid.Empty.
                if (String.IsNullOrEmpty(User.AssignedServer)||0 != String.Compare(User.AssignedServer, "$$LB$$", true))
                {
                    return LoadBalancer.GetDefaultLBNode();
                }

                DomainId = User.DomainId;
                return LoadBalancer.LoadBalance(User.DomainId, User.UserGuid.ToString());
            }
        }
    }
}
