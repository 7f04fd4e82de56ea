using System;

namespace user
{
    public static class GladUserMgr
    {
        /// <summary>The user's record, or null when there is none.</summary>
        public static SingleUser GetUserObject(Guid UserId)
        {
            DBUser u = DB.xaf_get_user_by_guid(UserId);
            if (u == null)
                return null;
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
