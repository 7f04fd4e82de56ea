using System;
using System.Collections.Generic;

namespace user
{
    /// <summary>
    /// Settings kept in the database (xaf_NamedValues) by owner, name and tag. A cluster-wide
    /// setting belongs to no user (the empty Guid); a user or domain setting to that user or
    /// domain. Names are unique under an owner and tag.
    /// </summary>
    public static class ClusterSettings
    {
        /// <summary>Tag of the host-name prefix → branding organisation map.</summary>
        public const string m_TagBrandingOrg = "branding_org";

        public static string GetSingleSetting(string Name, string Tag)
        {
            return GetSingleUserSetting(Guid.Empty, Name, Tag);
        }

        public static bool AddOrUpdateSetting(string Name, string Value, string Tag)
        {
            return AddOrUpdateUserSetting(Guid.Empty, Name, Value, Tag);
        }

        public static void DeleteSetting(string Name, string Tag)
        {
            DeleteUserSetting(Guid.Empty, Name, Tag, null);
        }

        public static List<NamedValue> GetSettings(string Tag)
        {
            return GetUserSettings(Guid.Empty, Tag);
        }

        public static bool GetBooleanValue(string Name, bool Default, string Tag)
        {
            return GetUserBooleabValue(Guid.Empty, Name, Default, Tag);
        }

        /// <summary>Null when the owner has no such setting.</summary>
        public static string GetSingleUserSetting(Guid UserId, string Name, string Tag)
        {
            if (string.IsNullOrEmpty(Name))
                return null;
            List<NamedValue> list = DB.xaf_get_named_value_byuid(UserId, Name, Tag);
            return list.Count == 0 ? null : list[0].Value;
        }

        public static List<NamedValue> GetUserSettings(Guid UserId, string Tag)
        {
            return DB.xaf_get_named_value_byuid(UserId, "*", Tag);
        }

        public static bool AddOrUpdateUserSetting(Guid UserId, string Name, string Value, string Tag)
        {
            return DB.xaf_put_named_value2(UserId, Name, Value, Tag) > 0;
        }

        /// <summary>Value null (or "*") deletes the name whatever its value.</summary>
        public static bool DeleteUserSetting(Guid UserId, string Name, string Tag, string Value)
        {
            return DB.xaf_delete_named_value(UserId, Name, Tag, Value) > 0;
        }

        /// <summary>"true"/"false" in any case; anything else (or no setting) gives Default.</summary>
        public static bool GetUserBooleabValue(Guid UserId, string Name, bool Default, string Tag)
        {
            bool b;
            return bool.TryParse(GetSingleUserSetting(UserId, Name, Tag), out b) ? b : Default;
        }

        public static Dictionary<string, string> GetDictFromNameValueList(List<NamedValue> List)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (List != null)
                foreach (NamedValue nv in List)
                    dict[nv.Name] = nv.Value;
            return dict;
        }
    }
}
