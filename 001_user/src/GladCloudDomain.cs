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

        /// <summary>The domain's users that are not deleted, the oldest first.</summary>
        public static List<SingleUser> GetDomainUsers(Guid DomainId)
        {
            List<SingleUser> users = new List<SingleUser>();
            foreach (System.Data.DataRow row in DB.xaf_get_users_by_domain(DomainId).Rows)
            {
                DBUser u = DB.GetUserFromDataRow(row);
                if (u.IsDeleted)
                    continue;
                users.Add(new SingleUser { UserGuid = u.UserGuid, DomainId = u.DomainId, Email = u.EmailLowerCase, FirstName = u.FirstName,
                    LastName = u.LastName, IsAdmin = u.IsAdmin, IsRootAdmin = u.IsRootAdmin, IsActivated = u.IsActivated, Created = u.Created });
            }
            return users;
        }

        /// <summary>The id of the domain's root admin, or null.</summary>
        public static string GetDomainAdminId(string DomainId)
        {
            foreach (System.Data.DataRow row in DB.xaf_get_users_by_domain(new Guid(DomainId)).Rows)
                if ((bool)row["IsRootAdmin"])
                    return row["UserGuid"].ToString();
            return null;
        }

        /// <summary>
        /// Buys Extra more users on the domain's recurring profile (acct_info PaypalProfileId) and
        /// stores the new UserPlan; -1 when the billing service refuses the change.
        /// </summary>
        public static int AutoUpgradeUserPlan(string DomainId, int Extra, bool ChargeNow)
        {
            Dictionary<string, string> acct = ClusterSettings.GetDictFromNameValueList(ClusterSettings.GetUserSettings(new Guid(DomainId), "acct_info"));
            int plan;
            string profile, period, planStr;
            if (!acct.TryGetValue("PaypalProfileId", out profile) || !acct.TryGetValue("UserPlan", out planStr) || !int.TryParse(planStr, out plan))
                return -1;
            acct.TryGetValue("RecurringPeriod", out period);
            int newPlan = plan + Extra;
            if (!string.IsNullOrEmpty(GladPayProfileMgr.UpdateRecurringProfile(profile, 0, 0, null, period, "User plan " + newPlan)))
                return -1;
            ClusterSettings.AddOrUpdateUserSetting(new Guid(DomainId), "UserPlan", newPlan.ToString(), "acct_info");
            return newPlan;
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

        /// <summary>A directory group by its object Guid, or null (as LDAPAuthenticator.GetUserFromLDAP finds users).</summary>
        public static ProxiedGroup GetProxiedGroupById(Guid DomainId, string GroupId)
        {
            return LDAPAuthenticator.FindByGuid(GroupId, found => new ProxiedGroup { m_GroupName = LDAPAuthenticator.First(found, "sAMAccountName") });
        }
    }

    /// <summary>A group of the tenant's directory.</summary>
    public class ProxiedGroup
    {
        public string m_GroupName;
    }

    public static class GladGroupMgr
    {
        /// <summary>The name of the tenant's group (setting tag group: the name, then one member a line), or null.</summary>
        public static string GetGroupName(Guid DomainId, string GroupId)
        {
            string v = ClusterSettings.GetSingleUserSetting(DomainId, GroupId, Common.GroupTag);
            return v == null ? null : v.Split('\n')[0];
        }
    }
}
