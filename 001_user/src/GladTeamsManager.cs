using System;
using System.Collections.Generic;

namespace user
{
    /// <summary>One team (tenant): a domain, its organisation and its licensed user count (acct_info UserPlan).</summary>
    public class GladTeam
    {
        public Guid DomainId { get; set; }
        public string Orgnization { get; set; }
        public string UserPlan { get; set; }
    }

    public static class GladTeamsManager
    {
        /// <summary>Every domain that has a root administrator.</summary>
        public static List<GladTeam> GetAllTeams()
        {
            List<GladTeam> teams = new List<GladTeam>();
            foreach (Guid domain in DB.xaf_get_all_domainid().Guids)
            {
                foreach (System.Data.DataRow row in DB.xaf_get_users_by_domain(domain).Rows)
                {
                    DBUser admin = DB.GetUserFromDataRow(row);
                    if (!admin.IsRootAdmin || admin.IsDeleted)
                        continue;
                    teams.Add(new GladTeam { DomainId = domain, Orgnization = admin.Description,
                        UserPlan = ClusterSettings.GetSingleUserSetting(domain, "UserPlan", "acct_info") });
                    break;
                }
            }
            return teams;
        }
    }
}
