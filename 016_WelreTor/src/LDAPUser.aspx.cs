/*
 * Lists directory users from the LDAP setup of the session's domain and imports the ones the
 * administrator checks. Page_Load checks the session, sets the group-policy checkboxes and loads
 * the plan size and current user count into CurrentUserPlan and CurrentUserCount. Refresh_Click
 * runs LoadADSUser, which builds an LDAP filter from the Contains box, fills a list through
 * SearchADUser and binds it to UsersRepeater. AddUser_Click counts the posted "uu^" fields and
 * checks the new total against the plan. It then redirects to an upgrade link, auto-upgrades the
 * plan or stops. When it does not stop, CreateUsers imports each selected user through AddUserFunc
 * and binds the per-user outcomes to ResultsList.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;

using user;

using VelteZo;

namespace WelreTor
{
    public partial class LDAPUserPage : WebAppBasePage 
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Only a WebAppPanel master has its style cleared; any other master page is left as it
            // is.
            WebAppPanel panel = this.Master as WebAppPanel;
            if (panel != null)
            {
                panel.style = "";
            }

            // An invalid session logs out and returns before any step that builds a Guid from
            // SessionDomainId.
            if (!IsValidSession)
            {
                Logout();

                return;
            }


            // This runs on every request, postbacks included, because SearchADUser reads
            // m_ShowConfig to decide whether to send the user to the configuration page.
            m_ShowConfig = GladTeamControl.CanEditLDAPSettinge(new Guid(SessionDomainId));
            // The checkbox defaults and profile info load only on the first request, so on
            // postback the checkboxes keep what the user posted.
            if (Page.IsPostBack)
                return;

            VisibleHomeDir.Checked = GladGroupPolicy.VisibleHomeDir(new Guid(SessionDomainId));
            CreateDefaultDir.Checked = GladGroupPolicy.CreateDefaultDir(new Guid(SessionDomainId));

            LoadProfileInfo();

            EmptyList.Text = "";
            Panel1.Visible = true;            
        }



        /// <summary>
        /// Adds one LDAPUser per directory entry that matches Filter, requesting at most 500
        /// results. An entry is marked as added when its e-mail, compared without case, belongs to
        /// an existing domain user. It returns false when the LDAP configuration is invalid or the
        /// search throws, with the message in EmptyList. A failure on a single entry only sets
        /// ErrorMsg and the loop goes on, so a true result can still come with a partial list.
        /// </summary>
        private bool SearchADUser(string Filter, List<LDAPUser> Users, List<SingleUser> ExistingUsers, string Domain)
        {
            Dictionary<string, string> EmailList = new Dictionary<string, string>();

            try
            {
                // Keys are lower-cased so the lookup ignores case. Two existing users whose
                // e-mails differ only in case make Add throw, which lands in the outer catch and
                // returns false.
                foreach (user.SingleUser item in ExistingUsers)
                    EmailList.Add(item.Email.ToLower(), item.Email);

                GladLDAP LdapObject = new GladLDAP(new Guid(SessionDomainId));
                if (!LdapObject.HasValidConfig)
                {
                    // Only users allowed to edit LDAP settings are redirected to the configuration
                    // page; all others just get false.
                    if (m_ShowConfig) Response.Redirect("LDAPCfgPage.aspx");
                    return false;
                }

                // The OU text box narrows the search base. Domain is the text after '@' in the
                // search box, and an empty one keeps the configured domain.
                LdapObject.SetOU(this.OU.Text);

                if (!string.IsNullOrEmpty(Domain))
                    LdapObject.SetFriendlyDomain(Domain);

                using (SearchResultCollection results = LdapObject.Search(Filter,SearchScope.Subtree, 500))
                {

                    foreach (SearchResult result in results)
                    {
                        try
                        {

                            DirectoryEntry entry = result.GetDirectoryEntry(); // not dispoed,

                            LDAPUser lu = new LDAPUser();

                            bool userAdded = false;
                            string part1 = entry.Properties["givenName"].Value as string;
                            string part2 = entry.Properties["SN"].Value as string;
                            // "*" stays as the SID when objectSid is missing or cannot be parsed,
                            // because the inner catch swallows the error.
                            string SID = "*";
                            try
                            {
                                byte[] sidBytes = entry.Properties["objectSid"].Value as byte[];
                                SecurityIdentifier sid = new SecurityIdentifier(sidBytes, 0);
                                SID = sid.ToString();
                            }
                            catch (Exception)
                            { 
                            }


                            lu.m_Email = entry.Properties["mail"].Value as string;
                            lu.m_FullName = entry.Properties["name"].Value as string;

                            // a system account AFPS may not contain an email address
                            if (string.IsNullOrEmpty(lu.m_Email))
                            {
                                // A principal name without '@' gets the LDAP object's friendly
                                // domain appended, so "abc" becomes "abc@" followed by m_FDomain.
                                lu.m_Email = entry.Properties["userPrincipalName"].Value as string;

                                if (-1 == lu.m_Email.IndexOf('@'))
                                    lu.m_Email = lu.m_Email + "@" + LdapObject.m_FDomain;
                            }

                            // When the given name or the surname is missing, sAMAccountName stands
                            // in for it, so an account with neither gets that name as both first
                            // and last name.
                            if (string.IsNullOrEmpty(part1))
                                part1 = entry.Properties["sAMAccountName"].Value as string;

                            if (string.IsNullOrEmpty(part2))
                                part2 = entry.Properties["sAMAccountName"].Value as string;



                            // has been added before
                            userAdded = EmailList.ContainsKey(lu.m_Email.ToLower());

                            // Mono's DirectoryEntry.Guid is not implemented: GladLDAP.EntryGuid reads it.
                            lu.m_KeyValue = "569E5E4B-A5A2-4305-BADC-2815ED469D2A;" + SessionDomainId + @";" + (entry.Properties["userPrincipalName"].Value as string) + @";" + SID + @";" + GladLDAP.EntryGuid(entry) +@";"+ (entry.Properties["sAMAccountName"].Value as string) +@"^"+ GladLDAP.EntryGuid(entry) + @"^" + part1 + @"^" + part2 + @"^" + lu.m_FullName;



                            // m_KeyValue holds ';'-joined identifiers followed by '^'-separated
                            // GUID, first name, last name and full name. CreateUsers splits posted
                            // values on '^' in this order, so a '^' inside a name shifts the
                            // fields.
                            if (userAdded)
                                lu.m_Added = true;
                            else
                                lu.m_Added = false; 
                            Users.Add(lu);
                        }
                        catch (Exception exp)
                        {
                            // Each failed entry overwrites this label, so only the last per-entry
                            // error stays visible.
                            this.ErrorMsg.Text = (String)GetLocalResourceObject("LDAPUserPage_SearchADUser_Load_user_failed") + exp.Message;
                        }
                    }
                }

                return true;
            }
            catch (Exception exp)
            {
                this.EmptyList.Text = (String)GetLocalResourceObject("LDAPUserPage_SearchADUser_Error_to_load_users") + exp.Message;
                return false;
            }
        }


        /// <summary>
        /// Turns each of backslash, '*', '(', ')' and NUL into a backslash plus two hex digits, so
        /// user text cannot change the filter's structure. For example "a*b(" becomes "a\2ab\28".
        /// All other characters pass through unchanged.
        /// </summary>
        private static string EscapeLdapFilter(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append(@"\5c"); break;
                    case '*': sb.Append(@"\2a"); break;
                    case '(': sb.Append(@"\28"); break;
                    case ')': sb.Append(@"\29"); break;
                    case '\0': sb.Append(@"\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }


        public void LoadADSUser()
        {
            VelteZo.UserMgmtLib userMgmt = new VelteZo.UserMgmtLib(null);

            List<LDAPUser> users = new List<LDAPUser>();

            List<SingleUser> existingUsers = new List<SingleUser>();
            existingUsers = GladCloudDomain.GetDomainUsers(new Guid(SessionDomainId));


           
            
            bool errFound = false;
            {
                string filter = "(objectCategory=user)";
                string auth = "";

                if (!string.IsNullOrEmpty(this.Contains.Text))
                {
                    int pos1 = this.Contains.Text.IndexOf('@');
                    if (pos1 == -1)
                    {
                        string name = EscapeLdapFilter(this.Contains.Text);
                        filter = "(&" + filter + "(|(cn=*" + name + "*)(name=*" + name + "*)))";
                    }
                    else
                    {
                        // The domain part is not escaped because it goes to SetFriendlyDomain, not
                        // into the filter string.
                        auth = this.Contains.Text.Substring(pos1 + 1); 
                        string accountName = EscapeLdapFilter(this.Contains.Text.Substring(0, pos1));

                        filter = "(&" + filter + "(cn=*"+ accountName +"*))";
                    }
                    
                }

                if (!SearchADUser(filter, users, existingUsers, auth))
                    errFound = true;
            }
            // The count includes entries loaded before a failure, so the empty-list message
            // appears only when nothing at all was added.
            m_UserCount = users.Count;
            if (m_UserCount == 0)
            {
                this.EmptyList.Text = (String)GetLocalResourceObject("LDAPUserPage_LoadADSUser_No_User_Found");
                // The hint to check the LDAP settings appears only when the list is empty and
                // SearchADUser also returned false.
                if (errFound)
                {
                    this.ErrorMsg.Text = (String)GetLocalResourceObject("LDAPUserPage_LoadADSUser_Please_verify_the_LDAP_settings");
                }
            }
            // The repeater is bound even after a failure, so a previous result list is replaced by
            // the new, possibly empty, one.
            UsersRepeater.DataSource = users;
            UsersRepeater.DataBind();
        }



        protected void LinkButton1_Click(object sender, System.EventArgs e)
        {
            // Records this page in CommitPage before the redirect to HostsPage.aspx.
            CommitPage = "LDAPUser.aspx";
            Response.Redirect("HostsPage.aspx");
        }


        /// <summary>
        /// Reads the domain's "acct_info" settings. The UserPlan key must exist, because the
        /// dictionary indexer throws when it is missing and nothing here catches that. On success
        /// it also refreshes the user count.
        /// </summary>
        private bool LoadProfileInfo()
        {
            List<NamedValue> settingList = ClusterSettings.GetUserSettings(new Guid(SessionDomainId), "acct_info");
            if (settingList == null)
            {
                this.ErrorMsg.Text = (String)GetLocalResourceObject("LDAPUserPage_LoadProfileInfo_Failed_to_load_profile_info");
                return false;
            }

            //-------------------
            // Get the base info
            //-------------------
            Dictionary<string, string> _tempSettings;
            _tempSettings = ClusterSettings.GetDictFromNameValueList(settingList);
            CurrentUserPlan = _tempSettings["UserPlan"];

            LoadUsers();
            
            return true;
        }


        protected void LoadUsers()
        {
            // A null list leaves CurrentUserCount as it was. When it stays empty, AddUser_Click
            // reports a system error.
            List<SingleUser> users = GladCloudDomain.GetDomainUsers(new Guid(SessionDomainId));
            if (users == null)
            { 
                
            }
            else
                CurrentUserCount = users.Count.ToString();
           
        }

        protected void AddUser_Click(object sender, System.EventArgs e)
        {
            UserMgmtLib lib = new UserMgmtLib(null);
            string token = AccessTicket.GetSystemToken("user_registeradmin");
            lib.x_glad_sys_token = token;

            string val = AccessTicket.GetIdentityTicket(0, new Guid(GladCloudDomain.GetDomainAdminId(SessionDomainId)));
            lib.x_glad_token = val;// user id needs to be a group admin that has user_manager role

            int CountDiff = 0;

            // Both values come from LoadProfileInfo and LoadUsers. If either is empty, nothing is
            // added.
            if (string.IsNullOrEmpty(CurrentUserPlan) || string.IsNullOrEmpty(CurrentUserCount))
            {
                ErrorMsg.Text = (String)GetLocalResourceObject("LDAPUserPage_AddUser_Click_System_Error");
                return;
            }

            // int.Parse throws on text that is not a number. The values normally come from
            // settings and a count.
            int planPurchased = int.Parse(CurrentUserPlan);
            int currentUserCount = int.Parse(CurrentUserCount);

            ErrorMsg.Text = "";

            // Every posted field whose name starts with "uu^" counts as one user to add.
            foreach (string s in Request.Params.AllKeys) // a copy: Mono fills Params lazily while Get runs
            {
                if (string.IsNullOrEmpty(s))
                    continue;
                if (s.StartsWith("uu^"))
                {
                    string val1 = Request.Params.Get(s);
                    string[] parser = s.Split('^');
                    if (parser.Length < 2)
                        continue;


                    CountDiff++;
                }
            }

            // Example: with a plan of 10 and 8 users, 3 checked users give 11 > 10 and take the
            // upgrade path, while 2 checked users reach exactly 10 and go straight to CreateUsers.
            if (((currentUserCount+CountDiff) > planPurchased))
            {
                // With a branding upgrade link, the user is sent there with e= the account e-mail,
                // t= a ticket from the storage service and c= a return URL to this page. No users
                // are created on this path.
                string Url = GetBrandingSetting("Brand_UpgradeLink");

                if (!string.IsNullOrEmpty(Url))
                {

                    LoadbalanceInfo node = LoadBalancer.LoadBalance(new Guid(SessionDomainId), SessionUserId, Request.Url.Scheme + "://" + Request.Url.DnsSafeHost);

                    string appendUrl = Url+"&e="+AccountEmail+"&t=";

                    VelteZo.WcfClientLibStorage storageLib = new VelteZo.WcfClientLibStorage(AccessTicket.GetSystemToken("WcfClientLibStorage"), null);
                    storageLib.UserEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
                    Result getResult = storageLib.Storage_GetTicket(appendUrl);
                    if (getResult == null || !getResult.Success)
                    {
                        ErrorMsg.Text = (String)GetLocalResourceObject("LDAPUserPage_AddUser_Click_Unabled_to_get_ticket");
                        return;
                    }

                    appendUrl += getResult.Context;


                    // callback url
                    string cancelUrl = node.m_PortalServerRootUri;
                    
                    // This makes sure exactly one slash comes before the page name when the root
                    // URI lacks a trailing one.
                    if (!cancelUrl.EndsWith("/"))
                        cancelUrl += "/";

                    cancelUrl += "LDAPUser.aspx";
                    appendUrl += "&c=" + cancelUrl;

                    Response.Redirect(appendUrl);
                    return;
                    
                }


                // handle upgrade problem

                int newPlanCount = GladCloudDomain.AutoUpgradeUserPlan(SessionDomainId, (currentUserCount + CountDiff - planPurchased), false);

                // -1 error system related
                if (newPlanCount == -1)
                {
                    // Nothing is created when the automatic upgrade fails.
                    ErrorMsg.Text = (String)GetLocalResourceObject("LDAPUserPage_AddUser_Click_Exceeds_allowed_user_quota");
                    return;

                }

                // The upgrade asks for the shortfall, 8 + 3 - 10 = 1 in the example above. Any
                // result other than -1 becomes the new plan size, and the users are then created.
                CurrentUserPlan = newPlanCount.ToString();
            }


            CreateUsers();
        }



        /// <summary>
        /// Imports one user for each posted "uu^" field. The field name's third '^' part is the
        /// e-mail. Its value is split on '^' in the m_KeyValue layout: the ';' list becomes the
        /// description, the GUID comes next, then the first and last names. Fields with too few
        /// parts are skipped and get no result row.
        /// </summary>
        protected int CreateUsers()
        {
            foreach (string s in Request.Params.AllKeys) // a copy: Mono fills Params lazily while Get runs
            {
                if (string.IsNullOrEmpty(s))
                    continue;
                if (s.StartsWith("uu^"))
                {
                    string val = Request.Params.Get(s);
                    string[] parser = s.Split('^');
                    string[] newParser = val.Split('^');

                    if (parser.Length < 3 || newParser.Length < 4)
                        continue;

                    AddUserFunc(newParser[2], newParser[3], parser[2], 0, newParser[0], newParser[1]);
                }
            }

            // m_ResultPage is set even when no field matched, and ResultsList then binds an empty
            // list.
            m_ResultPage = true;

            ResultsList.DataSource = m_UserResult;
            ResultsList.DataBind();            
            return 0;
        }



        /// <summary>
        /// Imports one directory user with a quota of 0 and appends one NamedValue to m_UserResult.
        /// Its name is "Last(email)" and its value is the outcome text. It returns false in every
        /// case, so callers learn the outcome only from m_UserResult. A bad UserGuid or domain
        /// admin id makes new Guid throw, and that is recorded as "Failed," plus the message.
        /// </summary>
        protected bool AddUserFunc(string firstName, string lastName, string email, int quota, string desc, string UserGuid)
        {

            NamedValue nv = new NamedValue();
            nv.Name = lastName + "(" + email + ")";

            try
            {
                Result result = GladUserMgr.ImportLDAPUser(new Guid(UserGuid),firstName.Trim(), lastName.Trim(), email.Trim(), new Guid(SessionDomainId), desc, quota, new Guid(GladCloudDomain.GetDomainAdminId(SessionDomainId)),
                                                            CreateDefaultDir.Checked, VisibleHomeDir.Checked, LDAPHomeDrive.Checked, false);

                
                if (result == null)
                {
                    nv.Value = "Create user failed.";
                }
                else
                {
                    if (!result.Success)
                    {
                        nv.Value = result.Reason;
                    }
                    else
                    {
                        try
                        {
                            // Standard edition sends the pro welcome mail, while other editions
                            // pick the personal or the regular template. A literal placeholder
                            // takes the place of a password.
                            if (string.Compare(SessionProductEdition, user.ProductEdition.Standard.ToString()) == 0)
                            {
                                EmailUtils.SendWelcomeProUserEmail(Request, firstName.Trim() + @" " + lastName.Trim(), email.Trim(), "[Your existing password]", null);
                            }
                            else
                            {
                                if (IsPersonalAccount)
                                    EmailUtils.SendWelcomePersonalUserEmail(GetBrandingSettingObjectId(), Request, firstName.Trim() + @" " + lastName.Trim(), email.Trim(), "[Your existing password]", null);
                                else
                                    EmailUtils.SendWelcomeUserEmail(GetBrandingSettingObjectId(), Request, firstName.Trim() + @" " + lastName.Trim(), email.Trim(), "[Your existing password]", null);
                            }
                            nv.Value = "Added Successfully";
                        }
                        catch (Exception)
                        { 
                            // The user already exists at this point, so a failed welcome mail is
                            // reported apart from a failed import.
                            nv.Value = "Created, Email sent failed";
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                nv.Value = "Failed," + exp.Message;
            }
            m_UserResult.Add(nv);
            return false;

        }

        protected void Refresh_Click(object sender, System.EventArgs e)
        {
            // Re-runs the directory search with the current OU and search text.
            LoadADSUser();
        }

        public string m_AuthInstanceId = "";
        
        /// <summary>
        /// Filled by AddUserFunc during one request and bound by CreateUsers.
        /// </summary>
        public List<NamedValue> m_UserResult = new List<NamedValue>();
        public bool m_ResultPage = false;
        public int m_UserCount = 0;
        /// <summary>
        /// Stays true until Page_Load replaces it with the domain's permission.
        /// </summary>
        public bool m_ShowConfig = true;

        protected void LinkButton1_Click1(object sender, EventArgs e)
        {
            Response.Redirect("LDAPCfgPage.aspx");
        }

        
    }
}
