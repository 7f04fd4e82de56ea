using System;

namespace user
{
    /// <summary>
    /// Looks users up for the services that hold only a user's Guid.
    /// </summary>
    public static class GladUserMgr
    {
        public static SingleUser GetUserObjectByEmail(string Email)
        {
            DBUser u = DB.xaf_get_user_by_name(Email);
            return u == null ? null : GetUserObject(u.UserGuid);
        }

        /// <summary>
        /// The user of that Guid from the user table (cached), else from the directory; null when
        /// neither knows it.
        /// </summary>
        public static SingleUser GetUserObject(Guid UserId)
        {
            DBUser u = DBUserCache.GetDBUser(UserId);
            if (u == null)
                return LDAPAuthenticator.GetUserFromLDAP(UserId.ToString());
            SingleUser su = new SingleUser();
            su.UserGuid = u.UserGuid;
            su.DomainId = u.DomainId;
            su.Email = u.EmailLowerCase;
            su.FirstName = u.FirstName;
            su.LastName = u.LastName;
            su.IsAdmin = u.IsAdmin;
            su.IsRootAdmin = u.IsRootAdmin;
            su.IsActivated = u.IsActivated;
            su.IsDeleted = u.IsDeleted;
            su.Created = u.Created;
            su.LastVisit = u.LastVisit;
            su.AssignedServer = u.AssignedServer;
            su.Quota = u.Quota;
            su.QuotaUsed = u.QuotaUsed;
            su.PwdHashHash = DB.xaf_get_password_hash_hash(u.UserGuid);
            return su;
        }
    }
}
