/*
 * Runs a device search page for administrators, with CSV export and per-device accept, reject,
 * wipe and delete actions. Page_Load checks the session and permissions, fills the dropdowns on
 * first load and may start a search by user email. Button1_Click picks the tenant or cluster
 * scope, queries devices, marks live server agents and binds the repeater. UserEmail, FromMMC and
 * ShowDdlTenants live in ViewState so they survive postbacks. Each action handler first passes
 * CanManageDevice; accept, reject and delete then rerun Button1_Click to refresh the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;


namespace WelreTor
{
    public partial class SearchDevicesPage : WebAppBasePage
    {
        public List<user.ShareACL> m_AclList = null;
        /// <summary>
        /// Defaults to true but Page_Load overwrites it with the read permission on every request
        /// before anything else uses it.
        /// </summary>
        public bool m_ShowPolicy = true;
        /// <summary>
        /// Set from the edit permission in Page_Load; CanManageDevice refuses every device action
        /// when it is false.
        /// </summary>
        public bool m_CanEdit = true;
        /// <summary>
        /// A plain field, so it is true only during the postback in which
        /// Field_SelectedIndexChanged ran, and false again on the next request.
        /// </summary>
        public bool m_InSearch = false;
        /// <summary>
        /// Kept in ViewState so the email chosen on first load is still known on later postbacks;
        /// returns null when it was never set.
        /// </summary>
        public string UserEmail
        {
            get
            {
                // Unset ViewState entry gives null rather than throwing on the cast.
                if (ViewState["UserEmail"] == null)
                    return null;

                return (string)ViewState["UserEmail"];

            }
            set
            {
                ViewState["UserEmail"] = value;
            }
        }

        /// <summary>
        /// True only after the first load saw the query string value fm=1; false when the key is
        /// absent.
        /// </summary>
        public bool FromMMC
        {
            get
            {
                if (ViewState["FromMMC"] != null)
                {
                    return (bool)ViewState["FromMMC"];
                }
                else
                {
                    return false;
                }
            }
            set
            {
                ViewState["FromMMC"] = value;
            }
        }

        /// <summary>
        /// True only when the tenant dropdown holds more than two items; Button1_Click and
        /// exportcsv_Click read the tenant selection only when it is true.
        /// </summary>
        public bool ShowDdlTenants
        {
            get
            {
                if (ViewState["ShowDdlTenants"] == null)
                    return false;

                return (bool)ViewState["ShowDdlTenants"];

            }
            set
            {
                ViewState["ShowDdlTenants"] = value;
            }
        }

        

        #region Page_Load
        /// <summary>
        /// A failed session check logs out; missing read permission or a failed AllowMMC check
        /// redirects. Otherwise the first load fills the controls and may run an initial search.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Returning right after Logout keeps the rest of the page from running for a dead
            // session.
            if (IsValidSession == false)
            {
                Logout();
                return;
            }

            // Edit permission only gates the device actions, while the read permission and
            // AllowMMC together decide whether the page is shown at all.
            m_CanEdit = TestPerm(user.GladAclObjects.GLAD_DEV_MGR, user.GladAclFlags.GLAD_ACL_EDIT);
            m_ShowPolicy = TestPerm(user.GladAclObjects.GLAD_DEV_MGR, user.GladAclFlags.GLAD_ACL_READ);

            if ((m_ShowPolicy == false) || (AllowMMC() == false))
            {
                Response.Redirect("/management/AccessDenied.aspx");
                return;
            }


            PageReturnUrl = "/portal/SearchDevicesPage.aspx";

            if (this.Page.IsPostBack == false)
            {
                
                
                // Only cluster admins and delegate cluster admins outside Servo mode get the
                // tenant list. Everyone else keeps ShowDdlTenants false and searches their own
                // tenant.
                if (IsServo == false && (SessionIsClusterAdmin || SessionIsDelegateClusterAdmin))
                {
                    
                    // The setting defaults to true when it is not stored.
                    bool MultiTenant = user.ClusterSettings.GetBooleanValue("MultiTenant", true,"cluster_settings");
                    if (MultiTenant)
                    {
                        List<user.GladTeam> AllTeams = user.GladTeamsManager.GetAllTeams();
                        // The "all" entry sits at index 0; Button1_Click and exportcsv_Click treat
                        // index 0 as a cluster-wide search.
                        DdlTenants.Items.Add(new ListItem("All Tenants", "all"));

                        // The session's own tenant is added second even when it is not activated,
                        // so it always follows "All Tenants" when found.
                        foreach (user.GladTeam item in AllTeams)
                        {
                            if (item.DomainId.ToString() == SessionDomainId)
                            {
                                DdlTenants.Items.Add(new ListItem(item.Orgnization, item.DomainId.ToString()));
                                break;
                            }
                        }

                        // The ordered copy lists the remaining tenants alphabetically after the
                        // two fixed entries.
                        List<user.GladTeam> OrderdTeams = AllTeams.OrderBy(o => o.Orgnization).ToList();

                        foreach (user.GladTeam item in OrderdTeams)
                        {
                            if (item.IsActivated)
                            {
                                ListItem li = new ListItem(item.Orgnization, item.DomainId.ToString());

                                // ListItem equality compares text and value, so the session's own
                                // tenant is not added twice when it is also activated.
                                if (DdlTenants.Items.Contains(li) == false)
                                {
                                    DdlTenants.Items.Add(li);
                                }
                            }
                        }

                    }
                    // "All Tenants" plus the own tenant makes two items, which leaves the dropdown
                    // hidden. A third tenant shows it. With MultiTenant off the list stays empty
                    // and the result is false.
                    ShowDdlTenants = DdlTenants.Items.Count > 2;
                    
                }
                
               

                // Each item value is the field name passed to Search and SearchCluster. Choosing
                // "Status" or "SyncStatus" swaps the text box for one of the two lists below.
                Field.Items.Add(new ListItem(LocUsrEml.Text, "UserEmail"));
                Field.Items.Add(new ListItem(LocDvcTpe.Text, "DeviceType"));
                Field.Items.Add(new ListItem(LocHstNme.Text, "HostName"));
                Field.Items.Add(new ListItem(LocOprStm.Text, "OsVer"));
                Field.Items.Add(new ListItem(LocCntSfw.Text, "ClientVer"));
                Field.Items.Add(new ListItem(LocSts.Text, "Status"));
                Field.Items.Add(new ListItem(LocSncSts.Text, "SyncStatus"));

                // The accept/reject list supplies the search term when the field is Status; it
                // stays hidden until Field_SelectedIndexChanged shows it.
                ActionName.Items.Add(new ListItem(LocAcd.Text, "accepted"));
                ActionName.Items.Add(new ListItem(LocRjd.Text, "rejected"));
                ActionName.Visible = false;

                // The selected code, "1" to "6", becomes the search term when the field is
                // SyncStatus.
                StatusList.Items.Add(new ListItem(LocSnc.Text, "1"));
                StatusList.Items.Add(new ListItem(LocFld.Text, "2"));
                StatusList.Items.Add(new ListItem(LocSncCpd.Text, "3"));
                StatusList.Items.Add(new ListItem(LocFldRtvSts.Text, "4"));
                StatusList.Items.Add(new ListItem(LocSncTskPnd.Text, "5"));
                StatusList.Items.Add(new ListItem(LocSncTskPsd.Text, "6"));
                StatusList.Visible = false;
            

                // id is expected to be a user Guid; fm=1 replaces it with the domain admin's id
                // and marks the page as opened from MMC.
                string id = Request.QueryString["id"];
                string from_mmc_str = Request.QueryString["fm"];

                if (string.IsNullOrEmpty(from_mmc_str) == false)
                {
                    if (from_mmc_str == "1")
                    {
                        id = user.GladCloudDomain.GetDomainAdminId(SessionDomainId);
                        FromMMC = true;
                    }
                }

           
                // A malformed id throws FormatException inside the try and is swallowed, so
                // UserEmail stays unset and no automatic search runs.
                if (string.IsNullOrEmpty(id) == false)
                {
                    
                    try
                    {
                        user.SingleUser SingleUserObj = user.GladUserMgr.GetUserObject(new Guid(id));
                        if (SingleUserObj != null)
                        {
                            UserEmail = SingleUserObj.Email;

                        }
                    }
                    catch (Exception)
                    { }
                }
                else
                {
               
                    // Without an id the page searches devices by the signed-in user's own email
                    // straight away.
                    try
                    {
                        user.SingleUser SingleUserObj = user.GladUserMgr.GetUserObject(new Guid(SessionUserId));
                        if (SingleUserObj != null)
                        {
                            Field.SelectedValue = "UserEmail";
                            FileName.Text = SingleUserObj.Email;
                            Button1_Click(null, null);
                        }
                    }
                    catch (Exception)
                    { }
                }

            }

            // After the first-load block, an email taken from the id or fm parameter fills the
            // criteria and runs the search once.
            if (this.Page.IsPostBack == false && string.IsNullOrEmpty(UserEmail) == false)
            {
                Field.SelectedValue = "UserEmail";
                FileName.Text = UserEmail;

                Button1_Click(null, null);
                
            }
      
        }
        #endregion

        #region Button1_Click
        /// <summary>
        /// Builds the search term from the visible input, chooses tenant or cluster scope, queries
        /// devices, converts times, marks live agents and binds PubsRepeater. Other handlers call
        /// it with null arguments to refresh the list.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            string outstr = FileName.Text;

            exportcsv.Visible = false;

            // Case-insensitive match. For Status the term is "accepted" or "rejected"; for
            // SyncStatus it is the code from StatusList; otherwise it is the text box value.
            if (String.Compare(Field.SelectedItem.Value, "status", true) == 0)
                outstr = ActionName.SelectedItem.Value;
            
            else
            if (String.Compare(Field.SelectedItem.Value, "syncstatus", true) == 0)
                outstr = StatusList.SelectedItem.Value;

            List<user.GladDBDeviceNode> devicelist = null;

            // SessionDomainId must parse as a Guid, or this line throws before any search.
            Guid domain_id = new Guid(SessionDomainId);
            bool cluster_search = false;

            // With the dropdown hidden, the search always stays in the session's tenant.
            if (ShowDdlTenants)
            {
                if (DdlTenants.SelectedIndex == 0)
                {
                    cluster_search = true;
                }
                else
                {
                    try
                    {
                        // A value that is not a Guid falls back to the session's tenant instead of
                        // failing the search.
                        domain_id = new Guid(DdlTenants.SelectedValue);
                    }
                    catch (Exception)
                    {
                        domain_id = new Guid(SessionDomainId);
                    }
                }
            }



            // An empty email criterion lists all devices of the scope instead of searching. Other
            // fields pass an empty text box straight to Search.
            if ((Field.SelectedValue == "UserEmail") && (string.IsNullOrEmpty(FileName.Text)))
            {
                if (cluster_search)
                {
                    devicelist = user.GladDBDevices.GetClusterDevices();
                }
                else
                {
                    devicelist = user.GladDBDevices.GetTenantDevices(domain_id);             
                }
            }

            else
            {
                if (cluster_search)
                {
                    devicelist = user.GladDBDevices.SearchCluster(Field.SelectedItem.Value, outstr, 0, 100);
                }
                else
                {
                    devicelist = user.GladDBDevices.Search(domain_id, Field.SelectedItem.Value, outstr, 0, 100);
                }
            }

            // A null result counts as "not found": the repeater is bound to an empty list, and
            // ResultCount keeps its previous text.
            if (devicelist == null)
            {
                ErrorMsg.Text = LocNotFou.Text;
                devicelist = new List<user.GladDBDeviceNode>();

                PubsRepeater.DataSource = devicelist;
                PubsRepeater.DataBind();
            }
            else
            {

              

                if (devicelist.Count != 0)
                    exportcsv.Visible = true;

                // check live server agents
                try
                {
                    // The server agent list belongs to the admin of domain_id, which is still the
                    // session's domain during a cluster search.
                    List<user.GladDevice> hwServerAgents = user.GladDeviceManager.GetServerAgentList(user.GladCloudDomain.GetDomainAdminId(domain_id.ToString()));

                    if (hwServerAgents != null)
                    {
                        // The dictionary serves as a set of agent InstanceIds; the indexer
                        // assignment tolerates duplicates without throwing.
                        Dictionary<string, string> agentCache = new Dictionary<string, string>();
                        foreach (user.GladDevice item in hwServerAgents)
                        {
                            agentCache[item.InstanceId] = item.InstanceId;
                        }

                        foreach (user.GladDBDeviceNode item in devicelist)
                        {
                            // Times are converted only here, so if the agent list is null or the
                            // lookup throws, LastLogin and LastReport are bound in their stored
                            // form.
                            item.LastLogin = GetReadableTime(item.LastLogin);
                            item.LastReport = GetReadableTime(item.LastReport);

                            if (agentCache.ContainsKey(item.InstanceId))
                                item.LiveDevice = true;
                            else
                                item.LiveDevice = false;

                        }
                    }

                }
                catch (Exception)
                { }

                ErrorMsg.Text = "";
                ResultCount.Text = devicelist.Count + " " + LocDvcFnd.Text; //devices found

                PubsRepeater.DataSource = devicelist;
                PubsRepeater.DataBind();

                // Only a non-null result resets the cookie timeout.
                ResetCookieTimeout();
            }
        }
        #endregion

        /// <summary>
        /// Turns a stored timestamp into text relative to now. For example, 3 days 5 hours ago
        /// gives "3" plus StrDaysAgo, and 2 h 30 min gives "2" plus StrHoursAgo.
        /// </summary>
        private string GetReadableTime(string t)
        {
            DateTime d1 = DateTime.Now;

            // On a failed parse TryParse sets d1 to DateTime.MinValue, so the gap exceeds 10000
            // days and the result is StrNever.
            DateTime.TryParse(t, out d1);
            DateTime d2 = DateTime.Now;

            TimeSpan ts = d2 - d1;

            // A time in the future becomes a 10-tick span, which falls through to StrLessMin.
            if (d2.Ticks < d1.Ticks)
                ts = new TimeSpan(10);

            if (ts.Days > 0)
            {
                if (ts.Days > 10000)
                {
                    return StrNever.Text;
                }
                    
                return ts.Days + " " + StrDaysAgo.Text;
            }
            else
                if (ts.Hours > 0)
                    return ts.Hours + " " + StrHoursAgo.Text;
                else
                    if (ts.Minutes > 0)
                        return ts.Minutes + " " + StrMinsAgo.Text;

                    else
                        return StrLessMin.Text;
        }

        #region Field_SelectedIndexChanged
        /// <summary>
        /// Exactly one of the three inputs is visible afterwards, matching what Button1_Click and
        /// exportcsv_Click read for the chosen field.
        /// </summary>
        protected void Field_SelectedIndexChanged(object sender, EventArgs e)
       {
            if (String.Compare(Field.SelectedItem.Value, "status", true) == 0)
            {
                FileName.Visible = false;
                ActionName.Visible = true;
                StatusList.Visible = false;
            }
            else
            if (String.Compare(Field.SelectedItem.Value, "syncstatus", true) == 0)
            {
                FileName.Visible = false;
                ActionName.Visible = false;
                StatusList.Visible = true;
            }
            else
            {
                FileName.Visible = true;
                ActionName.Visible = false;
                StatusList.Visible = false;
            }

            m_InSearch = true;
        }
        #endregion

        #region exportcsv_Click
        /// <summary>
        /// Reruns the search from the current control values rather than the rows on screen, then
        /// streams the rows as a devices.csv download.
        /// </summary>
        protected void exportcsv_Click(object sender, EventArgs e)
        {
            string outstr = FileName.Text;

            if (String.Compare(Field.SelectedItem.Value, "status", true) == 0)
                outstr = ActionName.SelectedItem.Value;

            else
                if (String.Compare(Field.SelectedItem.Value, "syncstatus", true) == 0)
                    outstr = StatusList.SelectedItem.Value;

            List<user.GladDBDeviceNode> devicelist = null;

            // An empty or whitespace term is replaced by "%" before searching.
            if (outstr.Trim() == "")
            {
                outstr = "%";
            }

            // When the dropdown is hidden, its SelectedValue is not a Guid, so the catch branch
            // searches the session's tenant.
            if (ShowDdlTenants && DdlTenants.SelectedIndex == 0)
            {
                devicelist = user.GladDBDevices.SearchCluster(Field.SelectedItem.Value, outstr, 0, 100);
            }
            else
            {
                try
                {
                    devicelist = user.GladDBDevices.Search(new Guid(DdlTenants.SelectedValue), Field.SelectedItem.Value, outstr, 0, 100);
                }
                catch (Exception)
                {
                    devicelist = user.GladDBDevices.Search(new Guid(SessionDomainId), Field.SelectedItem.Value, outstr, 0, 100);
                }
            }



            // No download happens on a null result; the page renders again with the "not found"
            // message.
            if (devicelist == null)
            {
                ErrorMsg.Text = LocNotFou.Text;
                devicelist = new List<user.GladDBDeviceNode>();

                PubsRepeater.DataSource = devicelist;
                PubsRepeater.DataBind();

                return;
            }

            if (devicelist.Count == 0)
                return;

            StringBuilder sb = new StringBuilder();

            #region Write_CSV_Content
            // Each row holds email, device type, host, OS, client version, status and LastLogin in
            // stored form. No header row is written.
            if (devicelist.Count != 0)
            {
                foreach (var item in devicelist)
                {
                    sb.Append(item.UserEmail);
                    sb.Append(",");

                    sb.Append(item.DeviceType);
                    sb.Append(",");

                    sb.Append(item.HostName);
                    sb.Append(",");

                    sb.Append(item.OsVer);
                    sb.Append(",");

                    sb.Append(item.ClientVer);
                    sb.Append(",");

                    sb.Append(item.Status);
                    sb.Append(",");

                    sb.Append(item.LastLogin);

                    sb.Append("\n");
                }
             
            }
           

            // Encoding.UTF8.GetBytes emits no byte order mark, and Content-Length below is this
            // byte count.
            byte[] csrc = Encoding.UTF8.GetBytes(sb.ToString());
            #endregion

            // Clearing drops any buffered page output and headers, so only the CSV goes out.
            Response.Clear();
            Response.ClearHeaders();
            Response.ClearContent();


            Response.AddHeader("Content-Disposition", "attachment; filename=devices.csv");
            Response.AddHeader("Content-Length", csrc.Length.ToString());
           
            Response.ContentType = "text/csv";

            Response.Flush();
            Response.BinaryWrite(csrc);
            // Response.End stops the page lifecycle here, so no page markup follows the file.
            Response.End();
        }
        #endregion

        
        /// <summary>
        /// Requires edit permission. Cluster admins outside Servo mode may manage any device;
        /// everyone else only devices whose domain matches their session's, compared
        /// case-insensitively. An unknown device id returns false.
        /// </summary>
        private bool CanManageDevice(string deviceId)
        {
            if (m_CanEdit == false)
                return false;

            if (IsServo == false && (SessionIsClusterAdmin || SessionIsDelegateClusterAdmin))
                return true;

            user.GladDBDeviceNode node = user.GladDBDevices.GetDevice(deviceId);
            return node != null && String.Compare(node.DomainId.ToString(), SessionDomainId, true) == 0;
        }

        /// <summary>
        /// InstanceId holds the device id of the clicked row. The device is marked accepted, the
        /// owner's team configuration change is signalled, and the list is searched again.
        /// </summary>
        protected void AllowBtn_Click(object sender, EventArgs e)
        {
            if (CanManageDevice(InstanceId.Value) == false)
                return;

            user.GladDBDevices.UpdateDeviceEntryStatus(InstanceId.Value,"accepted");

            user.GladDBDeviceNode node = user.GladDBDevices.GetDevice(InstanceId.Value);
            try
            {
                // Errors here, such as a UserId that is not a Guid, are swallowed so the refresh
                // below still runs.
                if (node != null)
                {
                    user.GladCloudDomain.OnTeamConfigureChanged(new Guid(node.UserId));
                }
            }
            catch (Exception)
            { }
       

            Button1_Click(sender, e);
        }

        #region DenyBtn_Click
        /// <summary>
        /// Mirrors AllowBtn_Click but sets the device to "rejected".
        /// </summary>
        protected void DenyBtn_Click(object sender, EventArgs e)
        {
            if (CanManageDevice(InstanceId.Value) == false)
                return;

            user.GladDBDevices.UpdateDeviceEntryStatus(InstanceId.Value, "rejected");
            user.GladDBDeviceNode node = user.GladDBDevices.GetDevice(InstanceId.Value);
            try
            {
                if (node != null)
                {
                    user.GladCloudDomain.OnTeamConfigureChanged(new Guid(node.UserId));
                }
            }
            catch (Exception)
            { }
            
            Button1_Click(sender, e);
        }
        #endregion

        #region WipeDevice_Async
        /// <summary>
        /// Fallback for a direct wipe that did not succeed: writes a device-wipe event to the file
        /// change log for the device's domain and user and reports the wipe as scheduled. Returns
        /// false for an unknown device.
        /// </summary>
        protected bool WipeDevice_Async()
        {           

            user.GladDBDeviceNode dbnode =  user.GladDBDevices.GetDevice(DeviceId.Value);

            if (dbnode == null)
                return false;

            user.GladDBFileChangeLog.AddChangeLogEntry(
                dbnode.DomainId.ToString(),
                dbnode.UserEmail,
                dbnode.UserId.ToString(),
                user.FileSysOperationType.EVENT_DEVICE_WIPE.ToString(),
                DeviceId.Value,
                dbnode.UserId.ToString(),
                DeviceId.Value.ToString(),
                "",
                "web","web_wipe");

            ErrorMsg.Text = Resources.Resources.DeviceWippingTaskIsScheduled;

            return true;
        }
        #endregion

        #region WipeDevice_Click
        /// <summary>
        /// Tries NSClient first; a null or unsuccessful result falls back to WipeDevice_Async, and
        /// only if that also fails is the failure shown. The device list is not refreshed
        /// afterwards.
        /// </summary>
        protected void WipeDevice_Click(object sender, EventArgs e)
        {


            if (CanManageDevice(DeviceId.Value) == false)
                return;

            user.Result Result = NSClient.User_WipeDevice(DeviceId.Value);

            if (Result == null)
            {
                if (WipeDevice_Async())
                    return;
                
                ErrorMsg.Text = (string)GetLocalResourceObject("UserDeviceMgrPage_WipeDevice_Click_Failed_to_wipe_the_device");
            }
            else
            {

                if (Result.Success == false)
                {
                    if (WipeDevice_Async())
                        return;
                    
                    ErrorMsg.Text = (string)GetLocalResourceObject("UserDeviceMgrPage_WipeDevice_Click_Failed_to_wipe_the_device_") +  Result.Reason;
                }
                else
                    ErrorMsg.Text = (string)GetLocalResourceObject("UserDeviceMgrPage_WipeDevice_Click_Device_is_wiped_clean");
            }
               
        }
        #endregion

        #region DeleteDevice_Click
        /// <summary>
        /// After deleting, the email criteria are restored when UserEmail is known, and the search
        /// reruns so the deleted device leaves the list.
        /// </summary>
        protected void DeleteDevice_Click(object sender, EventArgs e)
        {
            if (CanManageDevice(DeviceId.Value) == false)
                return;

            user.GladDeviceManager.DeleteDevice(DeviceId.Value);
            

            if (string.IsNullOrEmpty(UserEmail) == false)
            {
                Field.SelectedValue = "UserEmail";
                FileName.Text = UserEmail;               
            }

            Button1_Click(null, null);
            
        }
        #endregion
    }
}
