using System;
using VelteZo;

namespace user
{
    /// <summary>
    /// White-label settings (Brand_*): the organisation's own (tag "branding" under its id), else the
    /// cluster's (under the empty Guid), else the application setting of that name.
    /// </summary>
    public static class GladBrandingMgr
    {
        public const string BrandingTag = "branding";
        public const string DefaultProductName = "Tallanor Cloud Enterprise";

        public static string GetBrandingSetting(Guid BrandingId, string Name)
        {
            string value = null;
            if (BrandingId != Guid.Empty)
                value = ClusterSettings.GetSingleUserSetting(BrandingId, Name, BrandingTag);
            if (string.IsNullOrEmpty(value))
                value = ClusterSettings.GetSingleUserSetting(Guid.Empty, Name, BrandingTag);
            if (string.IsNullOrEmpty(value))
                value = Utils.GetTallanorSetting(Name);
            return value;
        }

        public static string GetProductName(Guid BrandingId)
        {
            string name = GetBrandingSetting(BrandingId, "Brand_ProductName");
            return string.IsNullOrEmpty(name) ? DefaultProductName : name;
        }

        /// <summary>The organisation's own value (no fallback), as BrandingMgrPage edits it.</summary>
        public static string GetBrandingSettingRaw(Guid BrandingId, string Name)
        {
            return ClusterSettings.GetSingleUserSetting(BrandingId, Name, BrandingTag);
        }

        public static bool AddOrUpdateBrandingSetting(Guid BrandingId, string Name, string Value)
        {
            return ClusterSettings.AddOrUpdateUserSetting(BrandingId, Name, Value, BrandingTag);
        }

        /// <summary>A mail template (welcome_admin.htm, welcome_user.htm, peersharefile.htm): the branding
        /// setting of that name, else the file of that name in the application folder, else empty.</summary>
        public static string GetTemplate(Guid BrandingId, System.Web.HttpRequest Request, string FileName)
        {
            string value = GetBrandingSetting(BrandingId, FileName);
            if (!string.IsNullOrEmpty(value))
                return value;
            string path = System.IO.Path.Combine(Request.PhysicalApplicationPath, FileName);
            return System.IO.File.Exists(path) ? System.IO.File.ReadAllText(path) : "";
        }

        /// <summary>The host-name prefix (cluster setting, tag branding_org) that selects this organisation's branding.</summary>
        public static string GetBrandingDomain(string BrandingId)
        {
            foreach (NamedValue nv in ClusterSettings.GetSettings(ClusterSettings.m_TagBrandingOrg))
                if (string.Compare(nv.Value, BrandingId, true) == 0)
                    return nv.Name;
            return "";
        }

        public static bool AddOrUpdateBrandingDomain(Guid BrandingId, string Prefix)
        {
            string old = GetBrandingDomain(BrandingId.ToString());
            if (old != "")
                ClusterSettings.DeleteSetting(old, ClusterSettings.m_TagBrandingOrg);
            return ClusterSettings.AddOrUpdateSetting(Prefix.ToLower(), BrandingId.ToString(), ClusterSettings.m_TagBrandingOrg);
        }
    }
}
