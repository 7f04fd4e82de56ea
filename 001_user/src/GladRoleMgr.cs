using System;

namespace user
{
    public class TallanorRole
    {
        public bool NoShowUpdater { get; set; }
    }

    /// <summary>A user's role in its tenant, kept as the tenant's setting "role" (tag "user_role").</summary>
    public static class GladRoleMgr
    {
        public static TallanorRole GetUserRole(Guid DomainId, Guid UserId)
        {
            string role = ClusterSettings.GetSingleUserSetting(DomainId, UserId.ToString(), "user_role");
            if (role == null)
                return null;
            return new TallanorRole { NoShowUpdater = role.IndexOf("NoShowUpdater", StringComparison.OrdinalIgnoreCase) >= 0 };
        }
    }
}
