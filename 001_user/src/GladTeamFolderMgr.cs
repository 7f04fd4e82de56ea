/*
 * Collects a domain's published team folders by going through every user of the domain and each
 * user's shares, keeping only shares whose DomainId matches; a share's ACLs are read separately by
 * its Guid.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace user
{
    /// <summary>
    /// A domain's team folders: the shares its users published (dbo.xaf_Shares) and their ACLs.
    /// </summary>
    public static class GladTeamFolderMgr
    {
        public static List<Share> EnumPublishedFolders(string DomainId)
        {
            // The Guid constructor throws on text that is not a Guid.
            Guid domain = new Guid(DomainId);
            List<Share> list = new List<Share>();
            foreach (DataRow row in DB.xaf_get_users_by_domain(domain).Rows)
                foreach (Share s in DB.xaf_enum_share((Guid)row["UserGuid"]))
                    if (s.DomainId == domain)
                        list.Add(s);
            return list;
        }

        public static List<ShareACL> GetTeamFolderAcls(Guid ShareUid)
        {
            return DB.xaf_enum_share_acl_by_share(ShareUid);
        }
    }
}
