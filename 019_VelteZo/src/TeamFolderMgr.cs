/*
 * Caches the team folders published in a user's domain, each with its ACL list, and turns them
 * into per-user ShareForSys records. GetPublishedFolderForUser calls LoadTeamFolders first. After
 * a successful load, m_Loaded is set and later calls reuse the cached list. A null enumeration or
 * any exception leaves m_Loaded false, so the next call loads again. Exceptions raised while
 * loading are caught and ignored.
 */
using System;
using System.Collections.Generic;
using System.Web;
using user;

namespace VelteZo
{
    public class TeamFolderMgr
    {
        public FileSysUser m_User;
        /// <summary>
        /// Set true only after a complete load, and nothing here sets it back, so folders published
        /// later are not picked up by this instance.
        /// </summary>
        public bool m_Loaded = false;

        public List<TeamFolder> m_TeamFolders = null;

        public TeamFolderMgr(FileSysUser User)
        {
            this.m_User = User;
        }

        public void LoadTeamFolders()
        {
            if (m_Loaded == true)
                return;

            try
            {
                List<Share> lstShares = user.GladTeamFolderMgr.EnumPublishedFolders(m_User.DomainId.ToString());
                // A null list returns without setting m_Loaded, so the next call retries the
                // enumeration.
                if (lstShares == null)
                    return;

                m_TeamFolders = new List<TeamFolder>();
                foreach (Share share in lstShares)
                {
                    TeamFolder teamFolder = new TeamFolder(share);
                    // Makes up to three attempts to fetch the ACLs; if all three return null, the
                    // folder is still added with a null m_AclList.
                    for (int i = 0; i < 3; i++)
                    {
                        teamFolder.m_AclList = user.GladTeamFolderMgr.GetTeamFolderAcls(teamFolder.ShareUid);
                        if (teamFolder.m_AclList != null)
                            break;
                    }

                    m_TeamFolders.Add(teamFolder);
                }

                // Reached only once every folder is built. If an exception is thrown earlier, it
                // is caught and ignored, which can leave a partial m_TeamFolders behind; a later
                // successful load replaces it.
                m_Loaded = true;

            }
            catch (Exception)
            {
            }
        }

        public List<ShareForSys> GetPublishedFolderForUser(Guid UserId)
        {
            LoadTeamFolders();

            // Returning null here means loading failed, which differs from an empty list, where no
            // folder produced an ACL for this user.
            if (m_Loaded == false)
                return null;

            if (m_TeamFolders == null)
                return null;

            List<ShareForSys> lstShares = new List<ShareForSys>();
            // Groups are looked up once per call and passed to every folder's GetShareAcl.
            List<FileSysGroup> fsGroups = m_User.GetRawGroupsUserBelongsTo(UserId);

            foreach (TeamFolder teamFolder in m_TeamFolders)
            {
                ShareACL shareACL = teamFolder.GetShareAcl(UserId, fsGroups);

                if (shareACL == null)
                    continue;

                ShareForSys shareForUser = new ShareForSys();
                shareForUser.AllowDeny = true;
                shareForUser.CanRead = shareACL.CanRead;
                // This value does not survive, because CanShare is set to false a few lines below;
                // only the expiration check can turn it back on.
                shareForUser.CanShare = teamFolder.EnableSharing;
                shareForUser.CanWrite = shareACL.CanWrite;
                shareForUser.Config = null;
                shareForUser.CreateDate = teamFolder.CreateTime;
                shareForUser.Dir = teamFolder.DirLocation;
                shareForUser.DomainId = teamFolder.DomainId;
                shareForUser.Expiration = teamFolder.ExpireTime;
                shareForUser.PublisherId = teamFolder.Publisher;
                shareForUser.ShareName = teamFolder.ShareName;
                shareForUser.ShareUid = teamFolder.ShareUid;
                shareForUser.CanShare = false;

                // With an expiration on 8888-08-08, the low bit of its seconds decides CanShare:
                // 37 seconds is odd, giving true; 20 seconds is even, giving false. Any other date
                // keeps it false.
                if (shareForUser.Expiration.Year == 8888 && shareForUser.Expiration.Month == 8 && shareForUser.Expiration.Day == 8)
                {
                    long lNumber = shareForUser.Expiration.Second;
                    if ((lNumber & 0x00000001) == 0)
                        shareForUser.CanShare = false;
                    else
                        shareForUser.CanShare = true;
                }

                lstShares.Add(shareForUser);
            }


            // Can be empty when no folder returned an ACL for the user or the user's groups.
            return lstShares;
        }
    }
}
