using System;

namespace user
{
    /// <summary>The search index each tenant's files are found in.</summary>
    public static class GladSearch
    {
        /// <summary>
        /// The tenant's search domain (setting "search_domain", tag "search", of the domain), made on
        /// first use from the domain id.
        /// </summary>
        public static string GetSearchDomainString(Guid DomainId, Guid UserId)
        {
            string name = ClusterSettings.GetSingleUserSetting(DomainId, "search_domain", "search");
            if (string.IsNullOrEmpty(name))
            {
                name = "d" + DomainId.ToString("N");
                ClusterSettings.AddOrUpdateUserSetting(DomainId, "search_domain", name, "search");
            }
            return name;
        }
    }
}
