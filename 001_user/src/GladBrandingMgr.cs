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
    }
}
