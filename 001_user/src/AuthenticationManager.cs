/*
 * Checks an e-mail and password against the user table and, when they match, returns the user's
 * profile and quota, an identity token and the current load-balancer node's endpoints; any other
 * outcome is a LoginResult with AUTH_FAILED.
 */
using System;
using System.Linq;
using System.Web.Security;

namespace user
{
    public static class AuthenticationManager
    {
        /// <summary>
        /// Signs a user in by e-mail and password (kept as its MD5 hash, after "ADS:domain:" for a
        /// directory user). The cookie is the identity token later calls present.
        /// </summary>
        public static LoginResult Login(string username, string password)
        {
            // Starts as a failure with AUTH_FAILED, so each early return below gives the same
            // reason without telling which check failed.
            LoginResult lr = new LoginResult();
            lr.Success = false;
            lr.Reason = FAILED_REASON.AUTH_FAILED.ToString("f");
            if (String.IsNullOrEmpty(username) || password == null)
                return lr;

            // Trimmed and lower-cased to match EmailLowerCase, while the password is only trimmed,
            // so its case still counts in the hash.
            string name = username.Trim().ToLower();
            string hash = FormsAuthentication.HashPasswordForStoringInConfigFile(password.Trim(), "MD5");
            using (DataClassesUserDataContext DB = new DataClassesUserDataContext(Config.ConnectionString))
            {
                xaf_User u = DB.xaf_Users.Where(x => x.EmailLowerCase == name && !x.IsDeleted).FirstOrDefault();
                // A local user stores the bare hash and a directory user stores "ADS:", a domain,
                // ":" and the hash, so for the latter only the prefix and the ":" plus hash ending
                // are compared.
                if (u == null || !(u.Password == hash || (u.Password.StartsWith("ADS:") && u.Password.EndsWith(":" + hash))))
                    return lr;

                LoadbalanceInfo node = LoadBalancer.GetCurrentNode();
                SingleUser su = new SingleUser();
                su.UserGuid = u.UserGuid;
                su.DomainId = u.DomainId;
                su.Email = u.EmailLowerCase;
                su.FirstName = u.FirstName;
                su.LastName = u.LastName;
                su.IsAdmin = u.IsAdmin;
                su.IsRootAdmin = u.IsRootAdmin;
                su.IsActivated = u.IsActivated;
                su.Created = u.Created;
                // A user who never visited gets the creation time as last visit.
                su.LastVisit = u.LastVisit ?? u.Created;
                su.AssignedServer = u.AssignedServer;
                DBUser figures = user.DB.xaf_get_user_by_guid(u.UserGuid);
                su.Quota = figures.Quota;
                su.QuotaUsed = figures.QuotaUsed;
                lr.User = su;
                // Ticket type 0, which GetUserGuidByIdentityTicket reads back as LapseSeconds.
                lr.Cookie = AccessTicket.GetIdentityTicket(0, u.UserGuid);
                lr.NSEndPoint = node.m_NameSpaceServer;
                lr.LSEndPoint = node.m_LocalStorageEndPoint;
                lr.PortalServer = node.m_PortalServerRootUri;
                lr.Success = true;
                lr.Reason = null;
            }
            return lr;
        }
    }
}
