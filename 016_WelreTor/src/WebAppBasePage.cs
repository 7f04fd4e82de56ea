using System;
using user;
using VelteZo;

namespace WelreTor
{
    /// <summary>
    /// Base of the web app's panels (pages shown inside the file web app): the namespace client bound
    /// to the signed-in user, and the keep-alive checks RefreshPage runs.
    /// </summary>
    public class WebAppBasePage : BasePage
    {
        private WcfClientLibStorage m_NSClient = null;

        /// <summary>The namespace service (this node's), called with the user's token.</summary>
        public WcfClientLibStorage NSClient
        {
            get
            {
                if (m_NSClient == null)
                {
                    m_NSClient = new WcfClientLibStorage(LoginToken, null);
                    m_NSClient.WcfEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
                }
                return m_NSClient;
            }
        }

        public WcfClientLibStorage UserNSClient
        {
            get { return NSClient; }
        }

        public bool IsValidSessionWithoutTimeout
        {
            get { return CheckSession(false, true); }
        }

        public bool IsValidSessionWithoutUpdate
        {
            get { return CheckSession(true, false); }
        }

        /// <summary>Records an operation of the signed-in user in the tenant's audit trail.</summary>
        public void AddOperationAudit(AuditAction Action, string Trace)
        {
            GladAuditTraceMgr.AddAuditTrace(new Guid(SessionDomainId), new Guid(SessionUserId), Action, Trace);
        }

        /// <summary>Records a use of the session now.</summary>
        public void ResetCookieTimeout()
        {
            AddOrSetValue("lastaccess", DateTime.UtcNow.Ticks.ToString());
        }

        /// <summary>The desktop client's embedded browser, or a session it started.</summary>
        public bool FromClientShell
        {
            get
            {
                if (Request.UserAgent != null && Request.UserAgent.Contains(";DotNetBrowser"))
                    return true;
                return GetFlag("sfc");
            }
        }

        /// <summary>The tenant's group policy ends sessions when the password changes.</summary>
        public bool DetectPwdChange
        {
            get
            {
                return !string.IsNullOrEmpty(SessionDomainId) &&
                    ClusterSettings.GetUserBooleabValue(new Guid(SessionDomainId), "DetectPwdChange", false, "group_policy");
            }
        }

        public string SessionPwdHash
        {
            get { return GetSessionValue("pwdhash"); }
        }

        public bool SessionIsGuest
        {
            get { return GetFlag("guest"); }
        }

        /// <summary>0 for the full web app, 1 for the compact panel.</summary>
        public int SessionDisplayMode
        {
            get
            {
                int mode = 0;
                int.TryParse(GetSessionValue("sdm"), out mode);
                return mode;
            }
            set { AddOrSetValue("sdm", value.ToString()); }
        }

        public string PageReturnUrl
        {
            get { return GetSessionValue("returl"); }
            set { AddOrSetValue("returl", value); }
        }

        public string CurrentUserCount
        {
            get { return GetSessionValue("CurrentUserCount"); }
            set { AddOrSetValue("CurrentUserCount", value); }
        }

        /// <summary>
        /// A support session (acting as another user) whose signed-in user is gone, deleted or no
        /// longer a cluster administrator.
        /// </summary>
        public bool IsBadSupportSession()
        {
            string original = OriginalUserId;
            if (string.IsNullOrEmpty(original) || string.Compare(original, SessionUserId, true) == 0)
                return false;
            Guid id;
            if (!Guid.TryParse(original, out id))
                return true;
            SingleUser u = GladUserMgr.GetUserObject(id);
            if (u == null || u.IsDeleted || !u.IsActivated)
                return true;
            string clusterAdmin = ClusterSettings.GetSingleSetting("default_admin_id", "default_domain_auth");
            return string.Compare(clusterAdmin, original, true) != 0;
        }

        public string OriginalUserId
        {
            get { return GetSessionValue("oui"); }
        }

        /// <summary>The text cut to at most Length characters, "..." marking a cut.</summary>
        public static string GetShortString(string Text, int Length)
        {
            if (Text == null || Text.Length <= Length)
                return Text;
            return Text.Substring(0, Length) + "...";
        }
    }
}
