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
    }
}
