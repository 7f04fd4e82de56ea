using System;
using System.Collections.Generic;

namespace user
{
    public static class GladCloudDomain
    {
        /// <summary>
        /// The storage descriptor (XML) that a domain gives its sub-users: the registration
        /// GetDomainSubUserStorageName names. Null when the domain has none.
        /// </summary>
        public static string GetSubUserStorageConfig(Guid DomainId)
        {
            List<NamedValue> list = DB.xaf_get_named_value_byuid(DomainId, GetDomainSubUserStorageName(DomainId), Common.StorageDescriptorTag);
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

        /// <summary>
        /// The name of the domain's storage registration (tag "service_storage") that its sub-users get:
        /// the one set by SetDomainSubUserStoage (setting SubUserStorage, tag "sys"), else the home storage.
        /// </summary>
        public static string GetDomainSubUserStorageName(Guid DomainId)
        {
            string name = ClusterSettings.GetSingleUserSetting(DomainId, "SubUserStorage", "sys");
            return string.IsNullOrEmpty(name) ? Common.HomeStorageServiceString : name;
        }

        public static void SetDomainSubUserStoage(Guid DomainId, string StorageName)
        {
            ClusterSettings.AddOrUpdateUserSetting(DomainId, "SubUserStorage", StorageName, "sys");
            OnTeamConfigureChanged(DomainId);
        }
    }
}
