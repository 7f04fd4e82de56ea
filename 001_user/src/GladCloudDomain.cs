using System;
using System.Collections.Generic;

namespace user
{
    public static class GladCloudDomain
    {
        /// <summary>
        /// The storage descriptor (XML) that a domain gives its sub-users: the domain's home
        /// storage registration. Null when the domain has none.
        /// </summary>
        public static string GetSubUserStorageConfig(Guid DomainId)
        {
            List<NamedValue> list = DB.xaf_get_named_value_byuid(DomainId, Common.HomeStorageServiceString, Common.StorageDescriptorTag);
            if (list == null || list.Count == 0)
                return null;
            return list[0].Value;
        }

        /// <summary>
        /// Marks the domain's team configuration (storage, policy) as changed now: the stamp
        /// TeamConfigChanged (tag "sys") tells caches of it to reload.
        /// </summary>
        public static void OnTeamConfigureChanged(Guid DomainId)
        {
            ClusterSettings.AddOrUpdateUserSetting(DomainId, "TeamConfigChanged", DateTime.UtcNow.Ticks.ToString(), "sys");
        }
    }
}
