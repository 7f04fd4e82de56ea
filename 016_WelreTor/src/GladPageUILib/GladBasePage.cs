/*
 * Keeps a page's per-user state in a cookie rather than in server memory. The first read decodes
 * the state cookie into a hashtable, and every write re-encodes the whole table and sends it back
 * as a domain cookie. When the sign-in token cookie differs from the token recorded in that state,
 * or the state has no user id, the identity is rebuilt from the user directory before anything is
 * read. Most properties are thin wrappers over string keys, with booleans stored as "yes"/"no" and
 * Guids, enums and XML as text. Validity checks compare the token, apply the tenant's inactivity
 * timeout and restamp the last access, while branding lookups try the reseller, domain, cookie,
 * token and host name in turn.
 */
using System;
using System.Collections;
using System.Text;
using System.Web.UI;
using user;

namespace GladPageUILib
{
    /// <summary>
    /// Page base of the portal. The session is the y-glad-state cookie (Base64 of "key\tvalue" lines,
    /// as MasterBase keeps it); the sign-in is the identity token in cookie y-glad-token, whose user
    /// fills the session's identity on first use (GetSessionObject, InitFromCookie).
    /// </summary>
    public class GladBasePage : Page
    {
        /// <summary>
        /// Null until the first GetSessionObject call on this page object; after that it holds the
        /// decoded state that every accessor reads and writes.
        /// </summary>
        private Hashtable m_Session = null;
        public bool m_ReadOnlyCookie = false;

        #region Cookie session
        /// <summary>
        /// Parses at most once per page object: later calls return at once, so all reads and writes
        /// during one request share the same table.
        /// </summary>
        public void GetSessionObject()
        {
            if (m_Session != null)
                return;

            // The table is assigned before the token check below, so the GetSessionObject call
            // inside InitFromCookie returns immediately instead of recursing.
            m_Session = new Hashtable();
            if (Request.Cookies["y-glad-state"] != null && !string.IsNullOrEmpty(Request.Cookies["y-glad-state"].Value))
            {
                // A cookie value that is not valid Base64 makes FromBase64String throw; the
                // exception leaves this method with m_Session already non-null but empty, so later
                // calls return that empty table.
                byte[] data = Convert.FromBase64String(Request.Cookies["y-glad-state"].Value);
                string text = Encoding.UTF8.GetString(data);
                string[] lines = text.Split('\n');
                for (int i = 0; i < lines.Length; i++)
                {
                    // Only lines with exactly one tab are kept: "userid\tabc" becomes key userid
                    // with value abc, while an empty line or a value that itself contains a tab is
                    // dropped.
                    string[] pair = lines[i].Split('\t');
                    if (pair.Length == 2)
                        m_Session[pair[0]] = pair[1];
                }
            }

            // A state that is absent or belongs to another sign-in is made from the presented token.
            string token = LoginToken;
            // Both sides are strings, so the comparison is by value, and a missing "token" key
            // gives null, which differs from any non-empty token. InitFromCookie returns false for
            // an unknown, deleted or inactive user and then leaves the parsed state as it was.
            if (!string.IsNullOrEmpty(token) && (m_Session["token"] as string != token || m_Session["userid"] == null))
                InitFromCookie(token);
        }

        /// <summary>
        /// Returns null for an absent key.
        /// </summary>
        public string GetSessionValue(string name)
        {
            GetSessionObject();
            return m_Session[name] as string;
        }

        /// <summary>
        /// Remove comes before Add because Hashtable.Add throws on an existing key, and a null
        /// value simply deletes the key. Every call re-encodes the entire table through
        /// SaveSessionObject.
        /// </summary>
        public void AddOrSetValue(string name, string value)
        {
            GetSessionObject();
            if (m_Session[name] != null)
                m_Session.Remove(name);
            if (value != null)
                m_Session.Add(name, value);
            SaveSessionObject();
        }

        /// <summary>
        /// Needs GetSessionObject to have run first, since m_Session is null before that. Entries
        /// are written as key, tab, value and joined by newlines with no escaping, which is why
        /// PageSignupInfo strips those characters. For example, userid=abc and isadmin=yes give
        /// "userid\tabc\nisadmin\tyes" (Hashtable order is unspecified) before Base64. An empty
        /// table gives an empty cookie value, which GetSessionObject reads as no state.
        /// </summary>
        public void SaveSessionObject()
        {
            StringBuilder sb = new StringBuilder();
            foreach (object key in m_Session.Keys)
            {
                if (sb.Length != 0)
                    sb.Append("\n");
                sb.Append(key.ToString());
                sb.Append("\t");
                sb.Append(m_Session[key].ToString());
            }

            byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
            // Base64FormattingOptions.None keeps the encoded value on one line, with no inserted
            // line breaks.
            SetDomainCookie("y-glad-state", Convert.ToBase64String(data, Base64FormattingOptions.None));
        }

        public void SetDomainCookie(string name, string value)
        {
            LoadBalancer.SetDomainCookie(name, value, Request, Response);
        }

        /// <summary>
        /// Case-insensitive match on "yes"; an absent key compares null with "yes" and yields
        /// false.
        /// </summary>
        protected bool GetFlag(string name)
        {
            return string.Compare(GetSessionValue(name), "yes", true) == 0;
        }

        /// <summary>
        /// Writes "no" rather than removing the key, so a cleared flag still takes space in the
        /// cookie.
        /// </summary>
        protected void SetFlag(string name, bool value)
        {
            AddOrSetValue(name, value ? "yes" : "no");
        }
        #endregion

        #region Sign-in
        /// <summary>
        /// Null when the cookie is absent. An empty cookie yields "", which GetSessionObject and
        /// CheckSession both treat as no sign-in.
        /// </summary>
        public string LoginToken
        {
            get { return Request.Cookies["y-glad-token"] == null ? null : Request.Cookies["y-glad-token"].Value; }
        }

        /// <summary>
        /// Fills the session's identity from the user a token names; false when it names none, or a
        /// user deleted or not activated.
        /// </summary>
        public bool InitFromCookie(string token)
        {
            // The token is resolved to a user Guid first; if that fails, the directory lookup is
            // skipped entirely.
            GuidResult id = AccessTicket.GetUserGuidByIdentityTicket(token);
            if (!id.Success)
                return false;
            SingleUser u = GladUserMgr.GetUserObject(id.Guid);
            if (u == null || u.IsDeleted || !u.IsActivated)
                return false;

            // When called from GetSessionObject this returns at once because the table already
            // exists; a direct call loads the state before the identity keys are overwritten.
            GetSessionObject();
            m_Session["userid"] = u.UserGuid.ToString();
            m_Session["domainid"] = u.DomainId.ToString();
            m_Session["fullname"] = (u.FirstName + " " + u.LastName).Trim();
            m_Session["email"] = u.Email;
            // Tenant admin and root admin both map to isadmin. cadmin is set separately, only when
            // the cluster's default admin setting names this user, and that comparison ignores
            // letter case in the Guid text.
            m_Session["isadmin"] = u.IsAdmin || u.IsRootAdmin ? "yes" : "no";
            string clusterAdmin = ClusterSettings.GetSingleSetting("default_admin_id", "default_domain_auth");
            m_Session["cadmin"] = string.Compare(clusterAdmin, u.UserGuid.ToString(), true) == 0 ? "yes" : "no";
            // Stored only when present, so an earlier pwdhash entry stays in the table when this
            // user has none.
            if (u.PwdHashHash != null)
                m_Session["pwdhash"] = u.PwdHashHash;
            // Recording the token ties the state to this sign-in, and a different token cookie
            // later triggers a rebuild in GetSessionObject. lastaccess holds UTC ticks, the format
            // CheckSession parses.
            m_Session["token"] = token;
            m_Session["lastaccess"] = DateTime.UtcNow.Ticks.ToString();
            SaveSessionObject();
            return true;
        }

        /// <summary>Minutes of inactivity after which a session ends (group policy WebSessionTimeout); 0 for never.</summary>
        public int GetWebSessionTimeout()
        {
            int minutes = 0;
            // Without a domain, the timeout is 0, meaning never. TryParse also leaves 0 when the
            // policy is missing or not a number. A domain id that is not a Guid makes the Guid
            // constructor throw.
            if (!string.IsNullOrEmpty(SessionDomainId))
                int.TryParse(ClusterSettings.GetSingleUserSetting(new Guid(SessionDomainId), "WebSessionTimeout", "group_policy"), out minutes);
            return minutes;
        }

        /// <summary>
        /// A token is presented and the session belongs to it (else is made from it); with Timeout the
        /// session must have been used within GetWebSessionTimeout, and with Update the use is recorded.
        /// </summary>
        protected bool CheckSession(bool Timeout, bool Update)
        {
            string token = LoginToken;
            if (string.IsNullOrEmpty(token))
                return false;
            // GetSessionValue loads the state first, which may rebuild it from the token. If that
            // rebuild failed, the token still mismatches or userid is empty, so the check fails
            // here.
            if (GetSessionValue("token") != token || string.IsNullOrEmpty(SessionUserId))
                return false;

            if (Timeout)
            {
                int minutes = GetWebSessionTimeout();
                long last;
                // Example: with a 30-minute policy, a lastaccess 45 minutes old fails the check
                // and one 20 minutes old passes. A missing or unparseable lastaccess skips the
                // timeout test.
                if (minutes != 0 && long.TryParse(GetSessionValue("lastaccess"), out last) &&
                    DateTime.UtcNow - new DateTime(last) > TimeSpan.FromMinutes(minutes))
                    return false;
            }
            // Restamping lastaccess makes each validated request extend the inactivity window;
            // passing false checks the session without extending it.
            if (Update)
                AddOrSetValue("lastaccess", DateTime.UtcNow.Ticks.ToString());
            return true;
        }

        public bool IsValidSession
        {
            // Runs the full check: token match, timeout and restamp.
            get { return CheckSession(true, true); }
        }

        /// <summary>A reseller signed in (cookie y-glad-rtoken) with a company in the session.</summary>
        public bool IsValidRSession
        {
            get
            {
                // Checks only that the reseller cookie is non-empty and that resellerid parses to
                // a non-empty Guid; the cookie's value is not resolved here.
                return Request.Cookies["y-glad-rtoken"] != null && !string.IsNullOrEmpty(Request.Cookies["y-glad-rtoken"].Value)
                    && PageCompanyId != Guid.Empty;
            }
        }

        /// <summary>Ends the session (both cookies) and sends the browser to sign in.</summary>
        public void Logout()
        {
            // Emptying both cookies ends the session: GetSessionObject treats an empty state as
            // none, and an empty token fails CheckSession.
            SetDomainCookie("y-glad-token", "");
            SetDomainCookie("y-glad-state", "");
            Response.Redirect("LoginPage.aspx");
        }
        #endregion

        #region Identity
        /// <summary>
        /// Each property in this region reads one key; setters go through AddOrSetValue, so
        /// assigning null deletes the key and every assignment re-encodes the cookie.
        /// </summary>
        public string SessionUserId { get { return GetSessionValue("userid"); } set { AddOrSetValue("userid", value); } }
        public string SessionDomainId { get { return GetSessionValue("domainid"); } set { AddOrSetValue("domainid", value); } }
        /// <summary>The user who signed in, when the session acts as another (support session).</summary>
        public string RealSessionUserId { get { return GetSessionValue("oui") ?? SessionUserId; } }
        public string SessionFullName { get { return GetSessionValue("fullname"); } set { AddOrSetValue("fullname", value); } }
        public string AccountEmail { get { return GetSessionValue("email"); } set { AddOrSetValue("email", value); } }
        public bool SessionIsAdmin { get { return GetFlag("isadmin"); } set { SetFlag("isadmin", value); } }
        public bool SessionIsClusterAdmin { get { return GetFlag("cadmin"); } set { SetFlag("cadmin", value); } }
        public bool SessionIsDelegateClusterAdmin { get { return GetFlag("dcadmin"); } set { SetFlag("dcadmin", value); } }
        /// <summary>
        /// Computed on each read rather than stored in the session.
        /// </summary>
        public bool SessionIsInstalledApp { get { return TallanorCloud.IsInstalledApp(); } }
        public bool SessionHasStorage { get { return GetFlag("hasstorage"); } set { SetFlag("hasstorage", value); } }
        public string SessionProductEdition { get { return GetSessionValue("edition"); } set { AddOrSetValue("edition", value); } }
        public string SessionProductType { get { return GetSessionValue("prodtype"); } set { AddOrSetValue("prodtype", value); } }
        public string SessionPortalServer { get { return GetSessionValue("portal"); } set { AddOrSetValue("portal", value); } }
        public bool SessionSawSelectPlanFirst { get { return GetFlag("sawplan"); } set { SetFlag("sawplan", value); } }
        public bool MountCloudStorage { get { return GetFlag("mount"); } set { SetFlag("mount", value); } }
        public string DisplayMode { get { return GetSessionValue("DisplayMode"); } set { AddOrSetValue("DisplayMode", value); } }
        public bool ResellerAccount { get { return GetFlag("reseller"); } set { SetFlag("reseller", value); } }
        public Guid PageCompanyId
        {
            get
            {
                Guid id = Guid.Empty;
                // TryParse yields Guid.Empty for a missing or malformed value, and IsValidRSession
                // and the branding lookup treat Empty as no reseller.
                Guid.TryParse(GetSessionValue("resellerid"), out id);
                return id;
            }
            set { AddOrSetValue("resellerid", value.ToString()); }
        }
        /// <summary>
        /// These read the sign-up flags held in the session, not a stored account record.
        /// </summary>
        public bool IsPersonalAccount { get { return PagePersonalAccount; } }
        public bool IsBizAccount { get { return PageBizAccount; } }
        #endregion

        #region Sign-up and cart
        public string PageEmail { get { return GetSessionValue("PageEmail"); } set { AddOrSetValue("PageEmail", value); } }
        public string PageFirstName { get { return GetSessionValue("PageFirstName"); } set { AddOrSetValue("PageFirstName", value); } }
        public string PageLastName { get { return GetSessionValue("PageLastName"); } set { AddOrSetValue("PageLastName", value); } }
        public string PagePassword { get { return GetSessionValue("PagePassword"); } set { AddOrSetValue("PagePassword", value); } }
        public string PageOrgName { get { return GetSessionValue("PageOrgName"); } set { AddOrSetValue("PageOrgName", value); } }
        public string PageUserPlan { get { return GetSessionValue("PageUserPlan"); } set { AddOrSetValue("PageUserPlan", value); } }
        public string PageStoragePlan { get { return GetSessionValue("PageStoragePlan"); } set { AddOrSetValue("PageStoragePlan", value); } }
        public string PageStorageProvider { get { return GetSessionValue("PageStorageProvider"); } set { AddOrSetValue("PageStorageProvider", value); } }
        public string PageStorageProviderId { get { return GetSessionValue("PageStorageProviderId"); } set { AddOrSetValue("PageStorageProviderId", value); } }
        public bool PageStorageReady { get { return GetFlag("PageStorageReady"); } set { SetFlag("PageStorageReady", value); } }
        public VelteZo.SignupInfo PageSignupInfo
        {
            get
            {
                string xml = GetSessionValue("PageSignupInfo");
                if (string.IsNullOrEmpty(xml))
                    return null;
                VelteZo.SignupInfo info = new VelteZo.SignupInfo();
                info.fromXml(xml);
                return info;
            }
            // Newlines and tabs are stripped from the XML because they are the cookie format's
            // record and field separators; null removes the key. The getter returns null for an
            // absent or empty value and otherwise rebuilds the object from the XML.
            set { AddOrSetValue("PageSignupInfo", value == null ? null : value.toXml().Replace("\n", "").Replace("\t", "")); }
        }
        public bool PageBYOC { get { return GetFlag("PageBYOC"); } set { SetFlag("PageBYOC", value); } }
        public string PageBYOCEndPoint { get { return GetSessionValue("PageBYOCEndPoint"); } set { AddOrSetValue("PageBYOCEndPoint", value); } }
        public bool PageIsHPCS { get { return GetFlag("PageIsHPCS"); } set { SetFlag("PageIsHPCS", value); } }
        public ProductEdition PageProductEdition
        {
            get
            {
                ProductEdition e = ProductEdition.Basic;
                Enum.TryParse(GetSessionValue("PageProductEdition"), out e);
                return e;
            }
            // Stored by name with the "f" format so that Enum.TryParse in the getter can read it
            // back.
            set { AddOrSetValue("PageProductEdition", value.ToString("f")); }
        }
        public bool PagePersonalAccount { get { return GetFlag("PagePersonalAccount"); } set { SetFlag("PagePersonalAccount", value); } }
        public bool PageBizAccount { get { return GetFlag("PageBizAccount"); } set { SetFlag("PageBizAccount", value); } }
        public string PageCCInfo { get { return GetSessionValue("PageCCInfo"); } set { AddOrSetValue("PageCCInfo", value); } }
        public bool PageAutoUpgrade { get { return GetFlag("PageAutoUpgrade"); } set { SetFlag("PageAutoUpgrade", value); } }
        public bool PageAcademicPrice { get { return GetFlag("PageAcademicPrice"); } set { SetFlag("PageAcademicPrice", value); } }
        public bool PageTryItFree { get { return GetFlag("PageTryItFree"); } set { SetFlag("PageTryItFree", value); } }
        public bool PageUserSelectPremium { get { return GetFlag("PageUserSelectPremium"); } set { SetFlag("PageUserSelectPremium", value); } }
        public bool PageUserSelectAcademic { get { return GetFlag("PageUserSelectAcademic"); } set { SetFlag("PageUserSelectAcademic", value); } }
        public bool PageUserQualifyUpgrade { get { return GetFlag("PageUserQualifyUpgrade"); } set { SetFlag("PageUserQualifyUpgrade", value); } }
        public string PageResellerRefer { get { return GetSessionValue("PageResellerRefer"); } set { AddOrSetValue("PageResellerRefer", value); } }
        public string PageResellerSelf { get { return GetSessionValue("PageResellerSelf"); } set { AddOrSetValue("PageResellerSelf", value); } }
        public string PageResellerDiscount { get { return GetSessionValue("PageResellerDiscount"); } set { AddOrSetValue("PageResellerDiscount", value); } }
        public string PageResellerCompanyName { get { return GetSessionValue("PageResellerCompanyName"); } set { AddOrSetValue("PageResellerCompanyName", value); } }
        public string PageRecurringProfileName { get { return GetSessionValue("PageRecurringProfileName"); } set { AddOrSetValue("PageRecurringProfileName", value); } }
        public string PageAdSource { get { return GetSessionValue("PageAdSource"); } set { AddOrSetValue("PageAdSource", value); } }
        public bool PageGCDProEntry { get { return GetFlag("PageGCDProEntry"); } set { SetFlag("PageGCDProEntry", value); } }
        public string PageDefaultStorCfg { get { return GetSessionValue("PageDefaultStorCfg"); } set { AddOrSetValue("PageDefaultStorCfg", value); } }
        public string PageUserPrice { get { return GetSessionValue("PageUserPrice"); } set { AddOrSetValue("PageUserPrice", value); } }
        public string PageSupportPrice { get { return GetSessionValue("PageSupportPrice"); } set { AddOrSetValue("PageSupportPrice", value); } }
        public bool PageAutoRenewSupport { get { return GetFlag("PageAutoRenewSupport"); } set { SetFlag("PageAutoRenewSupport", value); } }
        public string ConfigEntry { get { return GetSessionValue("ConfigEntry"); } set { AddOrSetValue("ConfigEntry", value); } }
        public string ProductType { get { return GetSessionValue("ProductType"); } set { AddOrSetValue("ProductType", value); } }
        public string RecurringAmount { get { return GetSessionValue("RecurringAmount"); } set { AddOrSetValue("RecurringAmount", value); } }
        public string RecurringPeriod { get { return GetSessionValue("RecurringPeriod"); } set { AddOrSetValue("RecurringPeriod", value); } }
        public string RecurringStartInDays { get { return GetSessionValue("RecurringStartInDays"); } set { AddOrSetValue("RecurringStartInDays", value); } }
        public string OneTimeAmount { get { return GetSessionValue("OneTimeAmount"); } set { AddOrSetValue("OneTimeAmount", value); } }
        public string PaypalProfileId { get { return GetSessionValue("PaypalProfileId"); } set { AddOrSetValue("PaypalProfileId", value); } }
        public string CartMainProductDesc { get { return GetSessionValue("CartMainProductDesc"); } set { AddOrSetValue("CartMainProductDesc", value); } }
        public string CartProdLine1_UserPlan { get { return GetSessionValue("CartProdLine1_UserPlan"); } set { AddOrSetValue("CartProdLine1_UserPlan", value); } }
        public string CartProdLine2_StoragePlan { get { return GetSessionValue("CartProdLine2_StoragePlan"); } set { AddOrSetValue("CartProdLine2_StoragePlan", value); } }
        public string CartTotalPriceDesc { get { return GetSessionValue("CartTotalPriceDesc"); } set { AddOrSetValue("CartTotalPriceDesc", value); } }
        public string StorageConfigNextPage { get { return GetSessionValue("StorageConfigNextPage"); } set { AddOrSetValue("StorageConfigNextPage", value); } }
        public string CommitPage { get { return GetSessionValue("CommitPage"); } set { AddOrSetValue("CommitPage", value); } }
        public string InvNo { get { return GetSessionValue("InvNo"); } set { AddOrSetValue("InvNo", value); } }
        public string CurrentPanelSrc { get { return GetSessionValue("CurrentPanelSrc"); } set { AddOrSetValue("CurrentPanelSrc", value); } }
        public string CurrentStoragePlan { get { return GetSessionValue("CurrentStoragePlan"); } set { AddOrSetValue("CurrentStoragePlan", value); } }
        public string CurrentUserPlan { get { return GetSessionValue("CurrentUserPlan"); } set { AddOrSetValue("CurrentUserPlan", value); } }
        #endregion

        #region Behaviour
        /// <summary>The management pages are open to a signed-in session that is not a guest's.</summary>
        public bool AllowMMC()
        {
            // Requires a user id in the session and no "guest" flag set to "yes".
            return !string.IsNullOrEmpty(SessionUserId) && !GetFlag("guest");
        }

        /// <summary>Permissions may be set by the tenant's admins and the cluster's.</summary>
        public bool ShowSecurityOption()
        {
            // Any one of the three admin flags is enough.
            return SessionIsAdmin || SessionIsClusterAdmin || SessionIsDelegateClusterAdmin;
        }

        /// <summary>The service-provider (hosted, multi-tenant) package.</summary>
        public bool IsServo
        {
            get { return TallanorCloud.IsServiceProviderPackage(); }
        }

        public bool IsMobile()
        {
            string agent = Request.UserAgent;
            // The browser capability check alone is enough; the user-agent substrings are a second
            // test, and Contains matches them case-sensitively.
            return Request.Browser.IsMobileDevice || (agent != null &&
                (agent.Contains("iPhone") || agent.Contains("iPad") || agent.Contains("Android") || agent.Contains("Mobile")));
        }

        /// <summary>The client's address, or the first a proxy forwarded for.</summary>
        public string GetIPAddress()
        {
            string forwarded = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(forwarded))
                return forwarded.Split(',')[0].Trim();
            return Request.UserHostAddress;
        }

        /// <summary>As MasterBase: the reseller, the session's domain, the brand cookie, the token's domain, or the host's branding organisation.</summary>
        public Guid GetBrandingSettingObjectId()
        {
            try
            {
                // Order matters: a reseller context wins over the signed-in user's own domain.
                if (PageCompanyId != Guid.Empty)
                    return PageCompanyId;

                if (!string.IsNullOrEmpty(SessionDomainId))
                    return new Guid(SessionDomainId);

                // A cookie from an earlier request stops the search before the directory lookups
                // below. A value that is not a Guid throws, and the catch turns that into
                // Guid.Empty.
                if (Request.Cookies["y-glad-brid"] != null && !string.IsNullOrEmpty(Request.Cookies["y-glad-brid"].Value))
                    return new Guid(Request.Cookies["y-glad-brid"].Value);

                GuidResult userId = AccessTicket.GetUserGuidByIdentityTicket(LoginToken);
                if (userId.Success)
                {
                    SingleUser userObject = GladUserMgr.GetUserObject(userId.Guid);
                    if (userObject != null && userObject.DomainId != Guid.Empty)
                    {
                        // Caches the result in the cookie, so later requests without a session
                        // stop at the cookie step.
                        SetDomainCookie("y-glad-brid", userObject.DomainId.ToString());
                        return userObject.DomainId;
                    }
                }

                // A host with three or more dot-separated labels uses its first label as the
                // setting key, so "tenant.portal.example" looks up "tenant"; shorter hosts skip
                // this step.
                string[] hostParts = Request.Url.Host.Split('.');
                if (hostParts.Length >= 3)
                {
                    string brandingOrg = ClusterSettings.GetSingleSetting(hostParts[0], ClusterSettings.m_TagBrandingOrg);
                    if (!string.IsNullOrEmpty(brandingOrg))
                    {
                        SetDomainCookie("y-glad-brid", brandingOrg);
                        return new Guid(brandingOrg);
                    }
                }
            }
            catch (Exception)
            {
            }

            // No match, or any exception in the chain, gives Guid.Empty, which is then passed on
            // as the branding object id.
            return Guid.Empty;
        }

        public string GetBrandingSetting(string name)
        {
            // Each call runs the whole lookup chain again.
            return GladBrandingMgr.GetBrandingSetting(GetBrandingSettingObjectId(), name);
        }

        public string GetProductName()
        {
            return GladBrandingMgr.GetProductName(GetBrandingSettingObjectId());
        }
        #endregion
    
        /// <summary>Set by a share landing when the share's owner turned download off for the recipient.</summary>
        public bool DisableShareDownload = false;
    }
}
