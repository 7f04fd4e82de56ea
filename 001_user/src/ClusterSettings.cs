using System;
using System.Collections.Generic;

namespace user
{
    /// <summary>
    /// Settings kept per user or domain under a tag (group_policy, ldap, group, folder_acls,
    /// folder_subscription …): the same named values as a user's meta (dbo.xaf_NamedValues).
    /// </summary>
    public static class ClusterSettings
    {
        /// <summary>The value of Name under Tag, or null when there is none.</summary>
        public static string GetSingleUserSetting(Guid UserId, string Name, string Tag)
        {
            List<NamedValue> list = DB.xaf_get_named_value_byuid(UserId, Name, Tag);
            return list == null || list.Count == 0 ? null : list[0].Value;
        }

        public static List<NamedValue> GetUserSettings(Guid UserId, string Tag)
        {
            return DB.xaf_get_named_value_byuid(UserId, "*", Tag);
        }

        public static bool AddOrUpdateUserSetting(Guid UserId, string Name, string Value, string Tag)
        {
            return DB.xaf_put_named_value2(UserId, Name, Value, Tag) > 0;
        }

        /// <summary>"*" or null as the name or value matches any.</summary>
        public static bool DeleteUserSetting(Guid UserId, string Name, string Tag, string Value)
        {
            return DB.xaf_delete_named_value(UserId, Name, Tag, Value) > 0;
        }
    }
}
