/*
 * Holds several ASP.NET Web Forms page classes that share cluster settings, cookies and session
 * values. A reseller login checks an MD5 hash of the typed password against reseller records. On a
 * match it stores the company, contact name and email, and sets a partner token cookie.
 * UpdateBasePage reads the home storage descriptor through the user metadata service, using the
 * "y-glad-token" cookie. It caches that descriptor as XML in session until it is written back.
 * EditEndPoint, WorkerNodesMgr and Zone read and write semicolon-joined endpoint strings in the
 * "worker_nodes" and "zones" cluster setting categories.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using VelteZo;
using user;
using System.Collections.Generic;

namespace WelreTor
{
    /// <summary>
    /// Login form for resellers; a successful match sets the page company, session name, account
    /// email and a partner token cookie before redirecting.
    /// </summary>
    public class ResellerLoginPage : BasePage
    {
        protected System.Web.UI.WebControls.Image LoginLeftImage;
        protected System.Web.UI.WebControls.Label ErrorMsg;
        protected System.Web.UI.WebControls.TextBox UserName;
        protected System.Web.UI.WebControls.RequiredFieldValidator reqName;
        protected System.Web.UI.WebControls.TextBox Password;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected System.Web.UI.WebControls.Button Button1;

        protected void Page_Load(object sender, EventArgs e)
        {
            LoginLeftImage.ImageUrl = "/portal/images/teamcloud.jpg";
            // Cookies are cleared only on the first GET, so opening the login page discards any
            // earlier reseller token and state, while postbacks from the form leave them alone.
            if (Page.IsPostBack)
            {
                return;
            }

            SetDomainCookie("y-glad-rtoken", "");
            SetDomainCookie("y-glad-state", "");
        }
        
        protected void ButtonLogin_Click(object sender, EventArgs e)
        {
            // Reset before any check so that a failed attempt leaves no company from an earlier
            // login selected.
            this.PageCompanyId = Guid.Empty;
            // Whitespace-only passwords are rejected here; the same trimmed text is what gets
            // hashed below.
            if (Password.Text.Trim().Length == 0)
            {
                ErrorMsg.Text = "Empty password";
                return;
            }

            // HashPasswordForStoringInConfigFile returns the MD5 digest as an uppercase hex
            // string, and the stored Password column is compared to it by exact equality.
            string sHash = System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(Password.Text.Trim(), "MD5");
            using (DataClassesResellerDataContext db = new DataClassesResellerDataContext())
            {

                // The typed name is trimmed and lowercased, so login is case-insensitive as long
                // as EmailLowerCase holds the lowercase address. The query is deferred until Any()
                // runs it.
                var owneraccount = from p in db.xaf_Resellers
                                   where p.EmailLowerCase == UserName.Text.Trim().ToLower() && p.Password == sHash
                                   select p;

                // A query expression is never null, so Any() decides the branch; if several rows
                // match, First() picks one in unspecified order.
                if (owneraccount != null && owneraccount.Any())
                {
                    xaf_Reseller account = owneraccount.First();
                    PageCompanyId = account.CompanyId;
                    SessionFullName = account.ContactName;

                    // Stored as typed (trimmed only), not in the lowercased form used for the
                    // lookup.
                    AccountEmail = UserName.Text.Trim();
                    //Set the Token Cookie From Partner Ticket
                    SetDomainCookie("y-glad-rtoken", user.AccessTicket.GetPartnerToken(account.CompanyId));

                    // The single-argument Redirect ends the response, so the following return only
                    // guards the code path.
                    Response.Redirect("ResellerWebAppPage.aspx");
                    return;
                }
                else
                {
                    // The same message is shown for an unknown name and a wrong password.
                    ErrorMsg.Text = "Login Name or Password doesn't match";
                }
            }

        }
    }
    /// <summary>
    /// Master page providing the form and two content placeholders; its load handler does nothing,
    /// and style defaults to empty.
    /// </summary>
    public class WebAppPanel : System.Web.UI.MasterPage
    {
        protected System.Web.UI.WebControls.ContentPlaceHolder HeadContent;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.ContentPlaceHolder MainContent;
        public string style = "";

        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
 
    /// <summary>
    /// Base for pages that edit the home storage descriptor: GetPageGsd loads it into session,
    /// derived pages change it, and SaveGSD writes it back.
    /// </summary>
    public class UpdateBasePage : BasePage
    {

        /// <summary>
        /// Backed by the "update_gsd" session value; each get parses a new object. Changes to a
        /// returned descriptor are therefore kept only when it is assigned back. Missing or
        /// unparsable XML yields null.
        /// </summary>
        protected user.VelteZoDescriptor PageGSD
        {
            get
            {
                string s = GetSessionValue("update_gsd");
                if (string.IsNullOrEmpty(s))
                    return null;

                user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
                try
                {
                    gsd.fromXml(s);
                }
                catch (Exception)
                {
                    return null;
                }
                return gsd;
            }
            set
            {
                // The value must not be null; every newline and tab is stripped from the XML,
                // including any inside element values, before it goes into session.
                string val = value.toXml();
                val = val.Replace("\n", "");
                val = val.Replace("\t", "");
                AddOrSetValue("update_gsd", val);
            }
        }
        protected string baseErrmsg = "";

        /// <summary>
        /// Runs on the first GET only. It fetches the "service_storage" metadata for the home
        /// storage service with the caller's token and parses the first entry into PageGSD. Each
        /// failure sets baseErrmsg and leaves PageGSD unchanged.
        /// </summary>
        protected void GetPageGsd()
        {
            if (IsPostBack)
                return;

            //One of Update Usage
            string token = Request.Cookies["y-glad-token"] == null ? null : Request.Cookies["y-glad-token"].Value;

            if (string.IsNullOrEmpty(token))
            {
                baseErrmsg = "Session Expired, Please Login again";
                // Relative to the parent folder, so pages using this are expected one level below
                // the login page.
                Response.Redirect("../loginpage.aspx");
                return;
            }

            user.MetaResult mr = null;
            VelteZo.UserMgmtLib usermgmt = new VelteZo.UserMgmtLib(null);
            usermgmt.x_glad_token = token;

            mr = usermgmt.User_GetMeta(null, user.Common.HomeStorageServiceString, "service_storage");

            if (!mr.Success)
            {
                baseErrmsg = mr.Reason;
                return;
            }

            if (mr.MetaList == null || mr.MetaList.Count == 0)
            {
                baseErrmsg = "No storage config found";
                return;
            }

            user.NamedValue nv = mr.MetaList[0];
            user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
            // Unlike the PageGSD getter, this parse is not wrapped, so malformed stored XML throws
            // out of GetPageGsd.
            gsd.fromXml(nv.Value);
            PageGSD = gsd;

        }

        /// <summary>
        /// Notifies the domain cache first, ignoring any exception, including a SessionDomainId
        /// that is not a Guid. This happens before the token check, so the notice is sent even when
        /// the session has expired or the save fails.
        /// </summary>
        protected user.Result SaveGSD(user.VelteZoDescriptor gsd)
        {
            //Tell web cache to refresh the teamconfig
            user.Result reTemp = new user.Result();
            try
            {

                user.GladCloudDomain.OnTeamConfigureChanged(new Guid(this.SessionDomainId));
            }
            catch (Exception)
            {
            }


            //One of Update Usage
            string token = Request.Cookies["y-glad-token"] == null ? null : Request.Cookies["y-glad-token"].Value;
            if (string.IsNullOrEmpty(token))
            {

                baseErrmsg = "Session Expired, Please Login again";
                Response.Redirect("../loginpage.aspx");
                reTemp.Success = false;
                // The "f" format gives the enum member's name as the reason text.
                reTemp.Reason = user.FAILED_REASON.ERR_INVALID_SESSION.ToString("f");
                return reTemp;
            }

            VelteZo.UserMgmtLib usermgmt = new VelteZo.UserMgmtLib(null);
            usermgmt.x_glad_token = token;

            user.Result re = null;
            re = usermgmt.User_PutMeta(null, user.Common.HomeStorageServiceString, gsd.toXml(), "service_storage");


            // On success the single-argument Redirect ends the response, so callers see the
            // returned result mainly on failure.
            if (re.Success)
            {
                Response.Redirect(@"../MyAccountPage.aspx");
            }

            return re;
        }
    }

    /// <summary>
    /// Lets the designated cluster administrator view and save this host's own worker-node endpoint
    /// entry.
    /// </summary>
    public class EditEndPoint : BasePage
    {
        protected System.Web.UI.WebControls.Label ErrorMsg;
        protected System.Web.UI.WebControls.TextBox ExternalDNS;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected System.Web.UI.WebControls.TextBox NameSpaceEP;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.TextBox PortalEP;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected System.Web.UI.WebControls.TextBox LocalProxyEP;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected System.Web.UI.WebControls.TextBox LocalStor;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
        protected System.Web.UI.WebControls.LinkButton LinkButton3;

        protected void Page_Load(object sender, EventArgs e)
        {

            // Any request without a valid cluster-admin session clears the token cookie before
            // going to login.
            if (!IsValidSession
               || !SessionIsClusterAdmin
               )
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }


            if (Page.IsPostBack)
            {
                return;
            }

            // Beyond being cluster admin, the user must match default_admin_id (case-insensitive).
            // If that is unset, setup goes to AdminAccount.aspx first. A mismatch redirects
            // without clearing the cookie.
            string admin = user.ClusterSettings.GetSingleSetting("default_admin_id", "default_domain_auth");
            if (string.IsNullOrEmpty(admin))
            {
                Response.Redirect("AdminAccount.aspx");
                return;
            }
            else if (string.Compare(admin, this.SessionUserId, true) != 0)
            {
                //Check if this is the administrator account

                Response.Redirect("LoginPage.aspx");
                return;
            }

            ExternalDNS.Text = "http://" + System.Net.Dns.GetHostName();

            // Keyed by the lowercased host name; the value is
            // "external;namespace;portal;proxy;localstor", as written by OnContinueClick.
            string jsonret = user.ClusterSettings.GetSingleSetting(System.Net.Dns.GetHostName().ToLower(), "worker_nodes");
            if (jsonret == null)
            {
                NameSpaceEP.Text = "http://" + System.Net.Dns.GetHostName() + "/namespace/n.svc/";
                PortalEP.Text = "http://" + System.Net.Dns.GetHostName() + "/portal/";
                LocalProxyEP.Text = System.Net.Dns.GetHostName() + ":8888";
                LocalStor.Text = "http://" + System.Net.Dns.GetHostName() + ":8080/localstor/n.svc/";
            }
            else
            {
                string[] strs = jsonret.Split(new char[] { ';' });
                ExternalDNS.Text = strs[0];
                NameSpaceEP.Text = strs[1];
                PortalEP.Text = strs[2];
                LocalProxyEP.Text = strs[3];
                LocalStor.Text = strs[4];

            }

        }

        protected void OnContinueClick(object sender, EventArgs e)
        {
            if (ExternalDNS.Text.EndsWith("/"))
            {
                ExternalDNS.Text = ExternalDNS.Text.Substring(0, ExternalDNS.Text.Length - 1);
            }

            // Joined in the same order Page_Load and LoadWorkerNodeList split on ';', so a ';'
            // typed inside any field shifts every later part.
            string send = ExternalDNS.Text + ";";
            send += NameSpaceEP.Text + ";";
            send += PortalEP.Text + ";";
            send += LocalProxyEP.Text + ";";
            send += LocalStor.Text;

            // Uses the same lowercased host key that Page_Load reads, so each host keeps a single
            // entry.
            user.ClusterSettings.AddOrUpdateSetting(System.Net.Dns.GetHostName().ToLower(), send, "worker_nodes");
            ErrorMsg.Text = "Changes saved successfully";
        }

        protected void ButtonBack_Click(object sender, EventArgs e)
        {
            Response.Redirect("UserMgrMode.aspx");
        }


    }

    /// <summary>
    /// Lists all worker-node entries for cluster admins and deletes one via query string.
    /// </summary>
    public class WorkerNodesMgr : BasePage
    {
        protected System.Web.UI.WebControls.Label PubFolderCount;
        protected System.Web.UI.WebControls.Label ErrorMsg;
        protected System.Web.UI.WebControls.LinkButton AttachLocalStorage;
        protected System.Web.UI.WebControls.LinkButton AllPubs;
        protected System.Web.UI.WebControls.Repeater PubsRepeater;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsValidSession)
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            //For Cluster Adminsitrator Only
            if (!SessionIsClusterAdmin)
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }


            // On postback the list is rebuilt and the query-string delete is skipped, so deletion
            // happens only on a GET.
            if (Page.IsPostBack)
            {
                LoadWorkerNodeList();
                return;
            }

            //Delete the node
            string operation = Request.QueryString["op"];
            string ip = Request.QueryString["id"];

            if (!string.IsNullOrEmpty(operation) && !string.IsNullOrEmpty(ip))
            {
                // Deletes only for the exact, case-sensitive op "delete" when k equals LinkKey.
                if (string.Compare(operation, "delete") == 0 && Request.QueryString["k"] == LinkKey)
                {
                    // Maps '|' to '#' and ':' to '+', so id "a|b:1" deletes the setting named
                    // "a#b+1"; Zone applies the same mapping.
                    ip = ip.Replace('|', '#').Replace(':', '+');
                    user.ClusterSettings.DeleteSetting(ip, "worker_nodes");
                }
            }

            LoadWorkerNodeList();
        }



        /// <summary>
        /// When GetSettings returns null, the count label and repeater are left untouched. Entries
        /// with fewer than five parts are skipped, the external name in part 0 is not shown, and
        /// the setting key becomes the node name.
        /// </summary>
        protected void LoadWorkerNodeList()
        {


            List<user.LoadbalanceInfo> listobj = new List<user.LoadbalanceInfo>();

            List<user.NamedValue> listval = user.ClusterSettings.GetSettings("worker_nodes");
            if (listval == null)
                return;
            

            foreach (user.NamedValue jsonval in listval)
            {
                string[] strs = jsonval.Value.Split(new char[] { ';' });
                if (strs.Length < 5)
                    continue;


                user.LoadbalanceInfo info = new user.LoadbalanceInfo();
                info.m_NameSpaceServerRootUri = strs[1];
                info.m_PortalServerRootUri = strs[2];
                info.m_RelayServer = strs[3];
                info.m_LocalStorageEndPoint = strs[4];
                info.m_NodeName = jsonval.Name;


                listobj.Add(info);

            }


            // For example, three usable entries give "3 Worker Node(s)".
            PubFolderCount.Text = listobj.Count + " Worker Node(s)";
            PubsRepeater.DataSource = listobj;
            PubsRepeater.DataBind();
        }

        /// <summary>
        /// Page_Load has already bound the list on this postback, so this binds it a second time.
        /// </summary>
        protected void AllPubs_Click(object sender, EventArgs e)
        {
            LoadWorkerNodeList();
        }
    }

    /// <summary>
    /// Edits the namespace endpoint stored for one node in the "zones" category; it is opened with
    /// the node in "f" and closes its window after saving.
    /// </summary>
    public class Zone : BasePage
    {
        protected System.Web.UI.WebControls.Label ErrorMsg;
        protected System.Web.UI.WebControls.TextBox NodeName;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator6;
        protected System.Web.UI.WebControls.TextBox NameSpaceEP;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.LinkButton LinkButton3;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsValidSession
               || !SessionIsClusterAdmin
               )
            {
                SetDomainCookie("y-glad-token", "");
                Response.Redirect("LoginPage.aspx");
                return;
            }

            if (Page.IsPostBack)
            {
                return;
            }

            // With "f" given, the name is mapped like WorkerNodesMgr ids, the field is locked, and
            // any stored endpoint is prefilled.
            string s = Request.QueryString["f"];
            if (!string.IsNullOrEmpty(s))
            {
                this.NodeName.Text = s.Replace('|', '#').Replace(':', '+');
                this.NodeName.Enabled = false;

                string o = user.ClusterSettings.GetSingleSetting(this.NodeName.Text, "zones");
                if (!string.IsNullOrEmpty(o))
                    this.NameSpaceEP.Text = o;
            }
        }

        protected void OnContinueClick(object sender, EventArgs e)
        {
            // Writes the name and endpoint as they are, without trimming, then sends the browser
            // to a page that closes the window.
            user.ClusterSettings.AddOrUpdateSetting(this.NodeName.Text, this.NameSpaceEP.Text, "zones");

            Response.Redirect("/portal/closewin.htm");
        }

    }
}
