using System;
using System.Collections.Generic;

namespace user
{
    /// <summary>A tenant: its domain and the user plan it bought (setting UserPlan, tag acct_info).</summary>
    public class GladTeam
    {
        public Guid DomainId { get; set; }
        public string UserPlan { get; set; }
    }

    public static class GladTeamsManager
    {
        /// <summary>Every tenant that has users; null when they cannot be read.</summary>
        public static List<GladTeam> GetAllTeams()
        {
            QuotaGuidsResult domains = DB.xaf_get_all_domainid();
            if (domains == null || !domains.Success)
                return null;

            List<GladTeam> teams = new List<GladTeam>();
            foreach (Guid domain in domains.Guids)
                teams.Add(new GladTeam { DomainId = domain, UserPlan = ClusterSettings.GetSingleUserSetting(domain, "UserPlan", "acct_info") });
            return teams;
        }
    }
}
