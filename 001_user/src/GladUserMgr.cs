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

        /// <summary>
        /// Adds a directory user to the domain under its directory Guid (no password here: it signs
        /// in against the directory), with its home-folder options as its own group-policy settings.
        /// Fails when a user has that e-mail already.
        /// </summary>
        public static Result ImportLDAPUser(Guid UserGuid, string FirstName, string LastName, string Email, Guid DomainId, string Description,
            int Quota, Guid AdminId, bool CreateDefaultDir, bool VisibleHomeDir, bool LDAPHomeDrive, bool Reserved)
        {
            if (DB.xaf_get_userid(Email) != Guid.Empty)
                return new Result { Success = false, Reason = FAILED_REASON.CREATE_USER_ACCOUNT_ALREADY_EXIST.ToString("f") };
            AdminDB.Execute(@"INSERT INTO dbo.""xaf_Users"" (""UserGuid"", ""FirstName"", ""LastName"", ""Password"", ""IsActivated"", ""IsAdmin"",
                ""IsRootAdmin"", ""Email"", ""EmailLowerCase"", ""Created"", ""IsSubDomain"", ""LastVisit"", ""DomainId"", ""IsDeleted"", ""UserType"",
                ""AssignedServer"", ""Description"") VALUES (@p0, @p1, @p2, '', true, false, false, @p3, @p4, @p5, false, @p5, @p6, false, @p7, '$$LB$$', @p8)",
                UserGuid, FirstName, LastName, Email, Email.ToLower(), DateTime.Now, DomainId, Common.LDAP_ADS_USER, Description);
            if (Quota > 0)
                DB.xaf_set_quota(UserGuid, Quota);
            ClusterSettings.AddOrUpdateUserSetting(UserGuid, "CreateDefaultDir@4", CreateDefaultDir.ToString(), "group_policy");
            ClusterSettings.AddOrUpdateUserSetting(UserGuid, "VisibleHomeDir@4", VisibleHomeDir.ToString(), "group_policy");
            ClusterSettings.AddOrUpdateUserSetting(UserGuid, "LDAPHomeDrive", LDAPHomeDrive.ToString(), "group_policy");
            return new Result { Success = true, Context = UserGuid.ToString() };
        }
    }
}
