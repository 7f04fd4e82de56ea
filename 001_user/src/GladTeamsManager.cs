using System;
using System.Collections.Generic;
using System.Data;

namespace user
{
    /// <summary>
    /// A tenant: its domain, its organisation (the root admin's description), whether it is active and
    /// the user plan it bought (setting UserPlan, tag acct_info).
    /// </summary>
    public class GladTeam
    {
        public Guid DomainId { get; set; }
        public string Orgnization { get; set; }
        public bool IsActivated { get; set; }
        public string UserPlan { get; set; }
    }

    public static class GladTeamsManager
    {
        /// <summary>Every tenant of the cluster, one per root admin.</summary>
        public static List<GladTeam> GetAllTeams()
        {
            return AdminDB.Query(@"SELECT ""DomainId"", ""Description"", ""IsActivated"" AND NOT ""IsDeleted"" AS ""Active""
                FROM dbo.""xaf_Users"" WHERE ""IsRootAdmin"" ORDER BY ""Created""",
                row => new GladTeam { DomainId = (Guid)row["DomainId"], Orgnization = AdminDB.Text(row, "Description") ?? "", IsActivated = (bool)row["Active"],
                    UserPlan = ClusterSettings.GetSingleUserSetting((Guid)row["DomainId"], "UserPlan", "acct_info") });
        }
    }

    /// <summary>Tenant options the admin pages read.</summary>
    public static class GladTeamControl
    {
        /// <summary>The tenant's admin may change its directory settings unless the setting LockLDAPSetting (tag ldap) is true.</summary>
        public static bool CanEditLDAPSettinge(Guid DomainId)
        {
            return !ClusterSettings.GetUserBooleabValue(DomainId, "LockLDAPSetting", false, "ldap");
        }

        /// <summary>Every upload keeps a version when the tenant's group policy sets ForceVersioned.</summary>
        public static bool ForceVersioned(Guid DomainId)
        {
            return ClusterSettings.GetUserBooleabValue(DomainId, "ForceVersioned", false, "group_policy");
        }
    }

    /// <summary>The group-policy settings (tag group_policy) GroupPolicyPage stores.</summary>
    public static class GladGroupPolicy
    {
        public static bool VisibleHomeDir(Guid DomainId)
        {
            return ClusterSettings.GetUserBooleabValue(DomainId, "VisibleHomeDir@4", false, "group_policy");
        }

        public static bool CreateDefaultDir(Guid DomainId)
        {
            return ClusterSettings.GetUserBooleabValue(DomainId, "CreateDefaultDir@4", false, "group_policy");
        }
    }
}
