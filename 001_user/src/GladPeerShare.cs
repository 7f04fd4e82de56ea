using System;
using System.Collections.Generic;
using System.Linq;

namespace user
{
    /// <summary>
    /// Peer (link) shares read and changed in-process, over the same tables as the user
    /// management service's peer share operations.
    /// </summary>
    public static class GladPeerShare
    {
        public static List<PeerShareReceived> EnumRecivedSharedObjects(string UserEmail)
        {
            return DB.xaf_peer_enum_share_acl_by_receiver_email(UserEmail);
        }

        public static PeerACLResult PeerEnumShareACL(Guid OwnerUid, string PathLocation, bool CaseSensitive)
        {
            PeerShare share = DB.xaf_peer_owner_enum_share(OwnerUid).FirstOrDefault(s => string.Compare(s.PathLocation, PathLocation, !CaseSensitive) == 0);
            if (share == null)
                return new PeerACLResult { Success = false, Reason = FAILED_REASON.SHARE_DOESNT_EXIST.ToString("f") };
            return new PeerACLResult { Success = true, ShareObject = share, ACLList = DB.xaf_peer_enum_share_acl_by_share(share.ShareUid) };
        }

        /// <summary>Every share the tenant's users own.</summary>
        public static List<PeerShare> EnumTenantSharedObjects(Guid DomainId)
        {
            return GladCloudDomain.GetDomainUsers(DomainId).SelectMany(u => DB.xaf_peer_owner_enum_share(u.UserGuid)).ToList();
        }

        /// <summary>
        /// The public links (settings tagged public_url, named by the link, valued "path\nowner")
        /// whose owner is one of Users, the tenant's users by id with their display names.
        /// </summary>
        public static List<PeerShare> EnumTenantPublicUrlOptimized(string DomainId, Dictionary<Guid, string> Users)
        {
            List<PeerShare> links = new List<PeerShare>();
            foreach (NamedValue nv in ClusterSettings.GetSettings(Common.PublicUrl))
            {
                string[] v = nv.Value.Split('\n');
                Guid owner;
                if (v.Length < 2 || !Guid.TryParse(v[1], out owner) || !Users.ContainsKey(owner))
                    continue;
                links.Add(new PeerShare { IsPublicUrl = true, ShareName = nv.Name, PathLocation = v[0], OwnerUid = owner, Memo = Users[owner], CreateTime = nv.LastAccessTime });
            }
            return links;
        }

        /// <summary>The share's grants, each with its expiry shown in local time.</summary>
        public static List<PeerShareACL> GetSharedObjectAcls(Guid ShareUid)
        {
            List<PeerShareACL> acls = DB.xaf_peer_enum_share_acl_by_share(ShareUid);
            acls.ForEach(a => a.DisplayExpireTime = a._expiration.ToString());
            return acls;
        }

        public static void PeerRemoveShareACL(Guid ShareUid, string UserEmail)
        {
            DB.xaf_peer_delete_share_acl(ShareUid, UserEmail);
        }

        public static void PeerRemoveShare(Guid OwnerUid, string PathLocation)
        {
            DB.xaf_peer_delete_share(OwnerUid, PathLocation);
        }
    }
}
