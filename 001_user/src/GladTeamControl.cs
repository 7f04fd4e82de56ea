using System;

namespace user
{
    /// <summary>Tenant-wide controls read from the tenant's group policy.</summary>
    public static class GladTeamControl
    {
        public static bool ForceVersioned(Guid DomainId)
        {
            return ClusterSettings.GetUserBooleabValue(DomainId, "ForceVersioned", false, "group_policy");
        }
    }
}
