/*
 * Builds a report of the shared objects in the session's domain and lets users with permission
 * revoke entries or download the list as CSV. Every request checks the session, sets the delete
 * permission and reruns LoadPubFolders. LoadPubFolders merges folder shares, public links and
 * file-request tickets into one list, filters it by the search text and binds it to PubsRepeater.
 * OnPubItemBound then fills each row's nested UserRepeater with recipient rows whose labels come
 * from the Localize controls. The click handlers run after Page_Load, so they rely on m_CanDelete
 * and on the data source that load just bound, and they tell entry kinds apart by comparing posted
 * text with those same localized labels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using user;


namespace WelreTor
{
    public class ShareReportPage : WelreTor.WebAppBasePage
    {
        /// <summary>
        /// Localized strings from the markup. Besides being display text, LocPbcLnk and LocFilReq
        /// serve as type tags: the delete handlers compare the posted permission label with their
        /// Text to decide what kind of entry is being removed.
        /// </summary>
        protected Localize LocEvn;
        protected Localize LocAllADUsr;
        protected Localize LocUknUsr;
        protected Localize LocExd;
        protected Localize LocBts;
        protected Localize LocFldLodShrObjLst;
        protected Localize LocPbcLnk;
        protected Localize LocFulCtr;
        protected Localize LocViwOly;
        protected Localize LocDwnOly;
        protected Localize LocFilReq;
        protected Localize LocUkn;
        protected Localize LocNa;
        protected Localize LocNvr;
        protected Localize LocEvrOne;
        protected Localize LocGrp;
        protected Localize LocSrtByEml;
        protected Localize LocSrtByPth;
        protected Localize LocSrtByCtr;
        protected Localize LocSrtByCrt;
        protected Localize LocSrtByPrm;
        protected Localize LocSrtByExpDte;
        protected Localize LocRstSrt;
        protected Localize LocEml;
        protected Localize LocPth;
        protected Localize LocCtr;
        protected Localize LocCrt;
        protected Localize LocPrm;
        protected Localize LocExp;
        protected Localize LocNoShrWerFou;
        protected Localize LocSrcResMsg;
        protected Localize LocRstSrc;
        protected Localize LocShdObj;
        protected Label PubFolderCount;
        protected LinkButton DelSelected;
        protected Label ErrorMsg;
        protected Panel BtnPanel;
        protected LinkButton exportcsv;
        protected Localize Localize1;
        protected Literal LtlMsg;
        protected Repeater PubsRepeater;
        protected TextBox TxtSearchPath;
        protected Button BtnSearch;
        protected HiddenField ShareAclType;
        protected HiddenField ShareLoc;
        protected HiddenField ShareId;
        protected HiddenField OwnerId;
        protected HiddenField ShareAclEmail;
        protected HiddenField FileRequestName;
        protected Button DeleteAcl;

        public List<ShareACL> m_AclList = null;
        /// <summary>
        /// Starts true, but Page_Load overwrites it on every request from the audit delete
        /// permission, before any click handler reads it.
        /// </summary>
        public bool m_CanDelete = true;

        /// <summary>
        /// True when the last load bound no rows, and also true when ViewState holds no value yet,
        /// so an unloaded report counts as empty.
        /// </summary>
        public bool ZeroPubFolder
        {
            get
            {
                if (ViewState["ZeroPubFolder"] == null) return true;
                return (bool) ViewState["ZeroPubFolder"];
            }
        }
        /// <summary>
        /// Tenant-wide maximum public link age in days, read from the LinkExpireDays group policy
        /// in LoadPubFolders. It is 0 when the setting is missing or unparsable, and OnPubItemBound
        /// treats 0 as no limit.
        /// </summary>
        private int m_maxPubLnkExpDys = 0;

        protected void Page_Load( object sender, EventArgs e )
        {
            // An invalid session is logged out and nothing is loaded or bound.
            if ( !IsValidSession )
            {
                Logout();
                return;
            }
            m_CanDelete = TestPerm( GladAclObjects.GLAD_AUDIT, GladAclFlags.GLAD_ACL_DELETE );
            if ( this.Page.IsPostBack == false )
            {
                // Only checked on the first load; a non-empty f query value hides the button
                // panel.
                string f = Request.QueryString["f"];
                if ( !String.IsNullOrEmpty( f ) )
                {
                    this.BtnPanel.Visible = false;
                    
                }
            }
            // Runs on postbacks too, so the current search text and any deletions are reflected,
            // and exportcsv_Click finds a bound data source.
            LoadPubFolders();
        }

        public string FormatBytes( long bytes )
        {
            // The suffixes are ordered largest first. The last one is the localized bytes word,
            // whose divisor ends up as 1.
            string[] Suffix = new string[] { "GB", "MB", "KB", LocBts.Text };
            // With four suffixes this is 1024^3, the gigabyte divisor, and it is divided by 1024
            // on each step.
            long max = (long)Math.Pow( 1024, Suffix.Length - 1 );

            foreach ( string s in Suffix )
            {
                // Example: 1536 fails the GB and MB tests, passes 1536 >= 1024 and prints "1.5
                // KB". A value of 500 reaches divisor 1 and prints "500" with the bytes word.
                if ( bytes >= max ) return string.Format( "{0:##.##} {1}", decimal.Divide(bytes, max), s );
                max /= 1024;
            }
            // Only reached when bytes is below 1, that is zero or negative.
            return "0 " + LocBts.Text;
        }
        
        /// <summary>
        /// PeerShareList collects every item for the total, and NewSL holds only the items matching
        /// the search text. Each source adds to both lists in the same pass, so the "X of Y"
        /// message can compare their counts.
        /// </summary>
        protected void LoadPubFolders()
        {
            // Maps each user GUID to "First Last (email)". It supplies Memo for every item and
            // decides which file-request owners belong to this domain.
            Dictionary<Guid, string> dic = new Dictionary<Guid, string>();

            string searchwords = TxtSearchPath.Text.Trim();
            List<PeerShare> NewSL = new List<PeerShare>();

            // get users domain
            List<SingleUser> userlist = GladCloudDomain.GetDomainUsers( new Guid( SessionDomainId ) );

            System.Diagnostics.Trace.WriteLine(String.Format("[LoadPubFolders][0]{0}", userlist.Count));
            
            foreach (SingleUser su in userlist)
            {
                //create the Full name and eamil dictionary.

                if (dic.ContainsKey(su.UserGuid) == false)
                    dic.Add(su.UserGuid, su.FirstName + " " + su.LastName + " (" + su.Email + ")");
                else
                {
                    // A repeated GUID keeps its first entry and is only traced.
                    System.Diagnostics.Trace.WriteLine(String.Format("[LoadPubFolders][1]{0},{1}", su.UserGuid, su.Email));
                }
            }

            // Null means the enumeration failed: the error label is set and the method returns
            // before counts, messages or binding are touched.
            List<PeerShare> PeerShareList = GladPeerShare.EnumTenantSharedObjects( new Guid( SessionDomainId ) );
            if ( PeerShareList == null )
            {
                ErrorMsg.Text = LocFldLodShrObjLst.Text;
                return;
            }

            foreach ( PeerShare pshare in PeerShareList )
            {
                // Owners not found among the domain's users are shown by their raw GUID string.
                if (dic.ContainsKey(pshare.OwnerUid))
                {
                    pshare.Memo = dic[pshare.OwnerUid];
                }
                else
                    pshare.Memo = pshare.OwnerUid.ToString();

                // The search is a case-sensitive substring match on PathLocation. Items that do
                // not match still count toward the total in PeerShareList.
                if (string.IsNullOrEmpty(searchwords) == false)
                {
                    if (pshare.PathLocation.Contains(searchwords))
                    {
                        NewSL.Add(pshare);
                    }
                    continue;
                }

                NewSL.Add( pshare );
            }

            // Now, let's add public url and the folder request item
            System.Diagnostics.Trace.WriteLine("[LoadPubFolders][1]");

            // Public links resolve creators through the same name dictionary. A null result simply
            // skips this section.
            List<PeerShare> shareList = GladPeerShare.EnumTenantPublicUrlOptimized(SessionDomainId, dic);
            if ( shareList != null )
            {
                // The setting is only parsed when public links exist. int.Parse throws on null or
                // non-numeric text, and the catch turns that into 0, meaning no limit.
                string strsettingvalue = ClusterSettings.GetSingleUserSetting(new Guid(SessionDomainId), "LinkExpireDays", "group_policy");
                try
                {
                    m_maxPubLnkExpDys = int.Parse(strsettingvalue);  
                }
                catch (Exception ex)
                {
                    m_maxPubLnkExpDys = 0;  
                }

                foreach ( PeerShare pshare in shareList )
                {
                    // Paths containing this fixed segment followed by /branding are compared
                    // lowercased and are left out of both the list and the total.
                    if (!pshare.PathLocation.ToLower().Contains("43811dcd-8c5a-4ef9-b903-2eea9ce88487/branding"))
                    {
                        // The link is added to the full list before filtering, so the total counts
                        // every public link.
                        PeerShareList.Add(pshare);

                        if (string.IsNullOrEmpty(searchwords) == false)
                        {
                            if (pshare.PathLocation.Contains(searchwords))
                            {
                                NewSL.Add(pshare);
                            }
                            continue;
                        }
                        NewSL.Add(pshare);
                    }
                }
            }

            // Let's add all the requested folder
            System.Diagnostics.Trace.WriteLine("[LoadPubFolders][2]");

            // Keys are the lowercased path, an underscore and the owner GUID; for example, path
            // "/Docs/In" gives "/docs/in_" plus the GUID. If one owner has two tickets for the
            // same folder, only the first is shown.
            Dictionary<string, string> CheckDuplicate = new Dictionary<string, string>();
            // Each ticket value is newline-separated: owner GUID, domain id, path, a field not
            // read here, and share name. Values without a newline are skipped.
            List<NamedValue> Litems = ClusterSettings.GetSettings("reqfile_ticket");
            if (Litems != null && Litems.Count > 0)
            {
                foreach (user.NamedValue nv in Litems)
                {
                    if (nv.Value.Contains("\n") == true)
                    {
                        string[] nvValSplit = nv.Value.Split('\n');

                        // Only tickets for the session's domain are shown, with the id compared
                        // case-insensitively.
                        if (SessionDomainId.Equals(nvValSplit[1], StringComparison.CurrentCultureIgnoreCase))
                        {
                            // A ticket has no share object of its own, so a PeerShare is built to
                            // carry it through the same repeater. IsFileRequest routes it to the
                            // file-request branch of OnPubItemBound.
                            PeerShare Create_Fake_Pshare = new PeerShare();
                            Create_Fake_Pshare.IsFileRequest = true;

                            Create_Fake_Pshare.OwnerUid = new Guid(nvValSplit[0]);
                            // Owners unknown to this domain's user list are dropped, which also
                            // guarantees that the dic lookup below succeeds.
                            if (!dic.ContainsKey(Create_Fake_Pshare.OwnerUid))
                            {
                                continue;
                            }

                            Create_Fake_Pshare.IsDir = true;
                            Create_Fake_Pshare.PathLocation = nvValSplit[2];
                            Create_Fake_Pshare.ShareName = nvValSplit[4];

                            // The setting's last access time is shown as the created time.
                            Create_Fake_Pshare.CreateTime = nv.LastAccessTime;
                            string checkDupstring = (Create_Fake_Pshare.PathLocation + "_" + Create_Fake_Pshare.OwnerUid.ToString()).ToLower();
                            
                            if (CheckDuplicate.ContainsKey(checkDupstring))
                            {
                                continue;
                            }
                            Create_Fake_Pshare.Memo = dic[Create_Fake_Pshare.OwnerUid];
                            CheckDuplicate.Add(checkDupstring, "");
                            PeerShareList.Add(Create_Fake_Pshare);

                            if (string.IsNullOrEmpty(searchwords) == false)
                            {
                                if (Create_Fake_Pshare.PathLocation.Contains(searchwords))
                                {
                                    NewSL.Add(Create_Fake_Pshare);
                                }
                                continue;
                            }
                            NewSL.Add(Create_Fake_Pshare);
                        }
                    }
                }
            }

            System.Diagnostics.Trace.WriteLine("[LoadPubFolders][3]");


            // Counts only the filtered items, for example "3" followed by the localized
            // shared-objects word.
            PubFolderCount.Text = NewSL.Count+" "+ LocShdObj.Text;

            if (string.IsNullOrEmpty(searchwords) == false)
            {
                //Show msg link when search option is specified
                if (PeerShareList.Count > NewSL.Count)
                {
                    String msg = LocSrcResMsg.Text;
                    string clearlink = LocRstSrc.Text;

                    msg = msg.Replace("[X]", NewSL.Count.ToString());
                    msg = msg.Replace("[Y]", PeerShareList.Count.ToString());
                    // The search text is user input placed into a Literal, so it is HTML-encoded.
                    // The localized strings are inserted as they are.
                    msg = msg.Replace("[WORD]", "\"" + HttpUtility.HtmlEncode(searchwords) + "\"");

                    // Clicking the span calls the client-side resetSearch.
                    clearlink = " <span class=\"lnk\" onclick=\"resetSearch();\">" + clearlink + "</span>";

                    //the message must be under the textbox(same style)
                    LtlMsg.Text = "<span class=\"mbadge sectextcolor\">" + msg + clearlink + "</span>";
                }
            }
            else
            {
                LtlMsg.Text = "";
            }

            System.Diagnostics.Trace.WriteLine("[LoadPubFolders][4]");
            PubsRepeater.DataSource = NewSL;
            PubsRepeater.DataBind();

            // The no-shares text is used only if no search message was set. The flag read by
            // ZeroPubFolder is stored either way.
            if (NewSL.Count == 0)
            {
                if (LtlMsg.Text == "")
                {
                    LtlMsg.Text = LocNoShrWerFou.Text;
                }
                ViewState["ZeroPubFolder"] = true;
            }
            else
            {
                ViewState["ZeroPubFolder"] = false;
            }
        }

        protected bool isUserDeleted( string UserId )
        {
            // A user that cannot be found counts as deleted. new Guid throws on a malformed id
            // string.
            SingleUser user = GladUserMgr.GetUserObject( new Guid( UserId ) );
            if ( user == null ) return true;
            return user.IsDeleted;
        }

        /// <summary>
        /// The arguments are objects because they come from data-binding expressions. A public URL
        /// takes precedence over a file request, and anything else, including null, gets the
        /// default character.
        /// </summary>
        public string GetShareTypeIcon(object isPublicURL, object isFileRequest)
        {
            if (isPublicURL != null)
            {
                if (Convert.ToBoolean(isPublicURL))
                {
                    return ">";
                }
            }

            if (isFileRequest != null)
            {
                if (Convert.ToBoolean(isFileRequest))
                {
                    return "\"";
                }
            }
            return "k";
        }

        /// <summary>
        /// Fills each share row's nested UserRepeater with recipient rows. One of three branches
        /// runs, depending on whether the share is a public link, a file-request ticket or an
        /// ordinary folder share.
        /// </summary>
        protected void OnPubItemBound( object sender, RepeaterItemEventArgs e )
        {
            RepeaterItem item = e.Item;
            PeerShare pshare = (PeerShare)item.DataItem;

            Repeater userRepeater = item.FindControl( "UserRepeater" ) as Repeater;
            if ( pshare.IsPublicUrl )
            {
                // A public link gets one synthetic recipient row: everyone, labelled as a public
                // link, with a "never" expiry unless it is changed below.
                List<PeerShareACL> shareListAcls = new List<PeerShareACL>();
                PeerShareACL nacl = new PeerShareACL();
                nacl.PublicLink = LocPbcLnk.Text;
                nacl.DisplayExpireTime = LocNvr.Text;
                nacl.UserEmail = LocEvrOne.Text;
                nacl.PathLoc = pshare.PathLocation;
                
                nacl.Expiration = pshare.ExpireTime.ToString();

                nacl.CreateTime = pshare.CreateTime;
                nacl.PathLoc = pshare.PathLocation;
                nacl.Creator = pshare.Memo;

                // A per-link expiry, keyed by the share name, takes precedence over the tenant
                // maximum.
                string pub_link_expire = user.ClusterSettings.GetSingleSetting(pshare.ShareName, "pub_link_expire");
                if (!String.IsNullOrEmpty(pub_link_expire))
                {
                    try
                    {
                        DateTime ctime = DateTime.Parse(pub_link_expire);
                        // Dates 7000 or more days ahead keep the "never" label, and unparsable
                        // values are ignored by the empty catch.
                        if ((ctime - DateTime.Now).TotalDays < 7000)
                            nacl.DisplayExpireTime = ctime.ToLocalTime().ToString();
                    }
                    catch (Exception)
                    { }
                }
                else
                {
                    // Without a per-link expiry, the remaining time is the tenant maximum minus
                    // the link's age. A maximum of 0 leaves "never".
                    bool expire_link = (m_maxPubLnkExpDys > 0);
                    if (expire_link == true)
                    {
                        // A maximum of 7000 days or more is shown as "never".
                        if (m_maxPubLnkExpDys >= 7000)
                        {
                            nacl.DisplayExpireTime = LocNvr.Text;
                        }
                        else
                        {
                            try
                            {
                                // Example: with a 30-day maximum and a link created 10.5 days ago,
                                // DayDiff is 19.5, shown as "19 Day(s) 12 Hour(s)".
                                double TimeDifInDays = (DateTime.Now - pshare.CreateTime).TotalDays;
                                double DayDiff = m_maxPubLnkExpDys - TimeDifInDays;
                                TimeSpan ts = TimeSpan.FromDays(DayDiff);

                                nacl.DisplayExpireTime = string.Format("{0} Day(s) {1} Hour(s)", Math.Floor(ts.TotalDays), ts.Hours);
                            }
                            catch (Exception)
                            {
                                // If TimeSpan.FromDays throws because the value is out of range,
                                // the maximum itself is shown instead.
                                nacl.DisplayExpireTime = "Max. " + m_maxPubLnkExpDys + " Day(s)";
                            }
                        }
                    }
                }
                shareListAcls.Add(nacl);
                userRepeater.DataSource = shareListAcls;
                userRepeater.DataBind();
            }            
            else if (pshare.IsFileRequest)
            {
                // The key includes String.GetHashCode of the path, so it must be built exactly as
                // DeleteAcl_Click and DelSelected_Click build it from the same path.
                String reqfolderkeyname = "reqfile_" + pshare.PathLocation.GetHashCode();
                List<PeerShareACL> shareListAcls = new List<PeerShareACL>();

                // Each setting is one recipient. Values are newline-separated as email, path, a
                // limit not read here, and expiration, and values with fewer than four fields are
                // skipped.
                List<NamedValue> Litems = ClusterSettings.GetUserSettings(pshare.OwnerUid, reqfolderkeyname);

                foreach (user.NamedValue nv in Litems)
                {
                    if (nv.Value.Contains("\n") == true)
                    {
                        string[] nvValSplit = nv.Value.Split('\n');
                        if (nvValSplit.Length < 4)
                        {
                            continue;
                        }

                        PeerShareACL nacl = new PeerShareACL();
                        nacl.ShareUid = pshare.OwnerUid;
                        nacl.PublicLink = LocFilReq.Text;

                        string email = nvValSplit[0];
                        if (string.IsNullOrEmpty(email))
                        {
                            // An empty email falls back to the share name taken from the ticket.
                            email = pshare.ShareName;
                        }



                        string path = nvValSplit[1];
                        string limit = nvValSplit[2];
                        string expirate = nvValSplit[3];

                        // These two fixed addresses are shown as the localized everyone text
                        // instead of an address.
                        if ("user@example.com".Equals(email, StringComparison.CurrentCultureIgnoreCase) ||
                            "1@1".Equals(email, StringComparison.CurrentCultureIgnoreCase))
                        {
                            nacl.UserEmail = LocEvrOne.Text;
                        }
                        else
                        {
                            nacl.UserEmail = email;
                        }
                        try
                        {
                            // The raw expiration string is kept even if it fails to parse.
                            nacl.Expiration = expirate;

                            // Compared with UTC now. For example, 2.25 days ahead shows "2 Day(s)
                            // 6 Hour(s)", any past date shows the expired text, and unparsable
                            // text shows the n/a text.
                            double TimeDifInDays = (DateTime.Parse(expirate) - DateTime.UtcNow).TotalDays;
                            if (TimeDifInDays < 0)
                            {
                                nacl.DisplayExpireTime = LocExd.Text;
                            }
                            else
                            {
                                TimeSpan ts = TimeSpan.FromDays(TimeDifInDays);
                                nacl.DisplayExpireTime = string.Format("{0} Day(s) {1} Hour(s)", Math.Floor(ts.TotalDays), ts.Hours);
                            }
                        }
                        catch (Exception)
                        {
                            nacl.DisplayExpireTime = LocNa.Text;
                        }

                        nacl.PathLoc = path;

                        // Memo contains "@" only when LoadPubFolders resolved the owner to "Name
                        // (email)"; otherwise the owner GUID is shown.
                        if (pshare.Memo.Contains("@"))
                        {
                            nacl.Creator = pshare.Memo;
                        }
                        else
                        {
                            nacl.Creator = pshare.OwnerUid.ToString();
                        }

                        // The setting name stored in ShareLink is what the delete handlers receive
                        // as the ticket setting to remove.
                        nacl.CreateTime = nv.LastAccessTime;
                        //res share link
                        nacl.ShareLink = nv.Name;

                        shareListAcls.Add(nacl);          
                    }
                }
                userRepeater.DataSource = shareListAcls;
                userRepeater.DataBind();            
            }
            else
            {
                // Ordinary shares use their own ACL list. If that list is null, the nested
                // repeater is left unbound.
                List<PeerShareACL> aclList = GladPeerShare.GetSharedObjectAcls(pshare.ShareUid);
                if (aclList == null)
                    return;

                foreach (PeerShareACL aclEnt in aclList)
                {
                    // Share-level fields are copied onto each ACL so the nested rows can show
                    // path, creator and created time. ShareLink carries the owner GUID.
                    aclEnt.CreateTime = pshare.CreateTime;
                    aclEnt.PathLoc = pshare.PathLocation;
                    aclEnt.Creator = pshare.Memo;
                    aclEnt.ShareLink = pshare.OwnerUid.ToString();
                    // Writers show as full control. For everyone else, a per-share boolean keyed
                    // by the lowercased recipient email chooses view-only when true and
                    // download-only when false or missing.
                    if (aclEnt.CanWrite)
                        aclEnt.PublicLink = LocFulCtr.Text;
                    else
                    {
                        bool bYesOrNo = ClusterSettings.GetUserBooleabValue(aclEnt.ShareUid, aclEnt.UserEmail.ToLower(), false, "share_perm_ex");

                        if (bYesOrNo == true)
                            aclEnt.PublicLink = LocViwOly.Text;
                        else
                            aclEnt.PublicLink = LocDwnOly.Text;
                    }
                }

                userRepeater.DataSource = aclList;
                userRepeater.DataBind();
            }
        }

        /// <summary>
        /// Fills su in place with display fields for an id that may be a group. The lookup order is
        /// domain group, then proxied group, then LDAP user; if all fail, the email is the n/a text
        /// and both names are the unknown text.
        /// </summary>
        private void GetUserInfoAsGroup(String GroupId, SingleUser su)
        {
            String GroupName = GladGroupMgr.GetGroupName(new Guid(SessionDomainId), GroupId);

            if (String.IsNullOrEmpty(GroupName))
            {
                ProxiedGroup pgroup = GladCloudDomain.GetProxiedGroupById(new Guid(SessionDomainId), GroupId);

                if (pgroup != null)
                {
                    // A proxied group has no email, so its whole name goes into LastName.
                    su.Email = LocNa.Text;
                    su.FirstName = "";
                    su.LastName = pgroup.m_GroupName;
                }
                else
                {
                    SingleUser su2 = LDAPAuthenticator.GetUserFromLDAP(GroupId);

                    if (su2 != null)
                    {
                        su.Email = su2.Email;
                        su.FirstName = su2.FirstName;
                        su.LastName = su2.LastName;
                    }
                    else
                    {
                        su.Email = LocNa.Text;
                        su.FirstName = LocUkn.Text;
                        su.LastName = LocUkn.Text;
                    }
                }
            }
            else
            {
                su.Email = LocNa.Text;
                su.FirstName = LocGrp.Text;
                su.LastName = GroupName;
            }
        }

        /// <summary>
        /// Removes one entry identified by the hidden fields posted with the form. ShareAclType
        /// holds the permission label shown for that row and is matched, ignoring case, against the
        /// localized public-link and file-request texts.
        /// </summary>
        protected void DeleteAcl_Click( object sender, EventArgs e )
        {
            // Without the audit delete permission, nothing changes and the page is not reloaded
            // here.
            if ( !m_CanDelete )
                return;
            if (ShareAclType.Value.ToLower() == LocPbcLnk.Text.ToLower())
            {
                //delete the share link(really expensive)
                //Get a list of settings by malueType
                List<NamedValue> Litems = ClusterSettings.GetSettings("public_url");

                // Scans every public_url setting for the first one whose first line equals
                // ShareLoc (case-sensitive) and deletes only that one. Malformed entries and
                // per-entry errors are skipped.
                foreach (user.NamedValue nv in Litems)
                {
                    try
                    {
                        string[] nvValSplit = nv.Value.Split('\n');
                        if (nvValSplit.Length < 2)
                        {
                            continue;
                        }
                        if (String.Compare(nvValSplit[0], ShareLoc.Value) == 0)
                        {
                            ClusterSettings.DeleteSetting(nv.Name, "public_url");

                            AddOperationAudit(AuditAction.AUDIT_DELETE_PUBURL, ShareLoc.Value);
                            break;
                        }
                    }
                    catch(Exception )
                    { }
                }
            }            
            else if (ShareAclType.Value.ToLower() == LocFilReq.Text.ToLower())
            {
                try
                {
                    // An empty ticket name deletes nothing. Any error is traced, and the page
                    // still reloads.
                    if (FileRequestName.Value != "")
                    {
                        ClusterSettings.DeleteSetting(FileRequestName.Value, "reqfile_ticket");

                        //reqfile_N where N is the object value hashcode
                        String token = "reqfile_" + ShareLoc.Value.GetHashCode();
                        // Removes the owner's matching per-path entry. The key is rebuilt from
                        // ShareLoc the same way OnPubItemBound builds it.
                        ClusterSettings.DeleteUserSetting(new Guid(OwnerId.Value), FileRequestName.Value, token, "");

                        AddOperationAudit(AuditAction.AUDIT_DELETE_REQUEST_FILE, ShareLoc.Value +";"+OwnerId.Value+";"+ShareAclEmail.Value);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("[ShareReportPage]DeleteAcl_Click,ex:"+ex.ToString());
                }
            }
            else
            {
                // Removes one recipient by email, then removes the whole share once its last ACL
                // is gone.
                GladPeerShare.PeerRemoveShareACL( new Guid( ShareId.Value ), ShareAclEmail.Value );
                AddOperationAudit(AuditAction.AUDIT_DELETE_SHARE_FOLDER, ShareAclEmail.Value);

                List<PeerShareACL> aclList = GladPeerShare.GetSharedObjectAcls(new Guid(ShareId.Value));
                if (aclList.Count == 0)
                {
                    GladPeerShare.PeerRemoveShare(new Guid(OwnerId.Value), ShareLoc.Value);
                }
            }
            // Reloads so the repeater reflects the deletion.
            LoadPubFolders();
        }

        /// <summary>
        /// Each checked row arrives as a form key "su_" followed by five ';'-separated fields: id,
        /// type label, path, email, and a setting name or id. Keys without the prefix, or with any
        /// other field count, are skipped, so a ';' inside a path or email causes that row to be
        /// ignored.
        /// </summary>
        protected void DelSelected_Click( object sender, EventArgs e )
        {
            if ( !m_CanDelete )
                return;
            foreach ( string parameter in  Request.Params.Keys)
            {
                if (String.IsNullOrEmpty(parameter))
                {
                    continue;
                }

                if (!parameter.StartsWith("su_"))
                {
                    continue;
                }

                string nameVal = parameter.Substring(3);
                string[] nameValueArray = nameVal.Split( ';' );
                if ( nameValueArray.Length != 5 )
                    continue;

                // Public links are removed the same way as in DeleteAcl_Click, matching the first
                // line of each setting against the path field.
                if (nameValueArray[1].ToLower() == LocPbcLnk.Text.ToLower())
                {
                    //delete the share link(really expensive)
                    //Get a list of settings by malueType
                    List<NamedValue> Litems = ClusterSettings.GetSettings("public_url");

                    foreach (user.NamedValue nv in Litems)
                    {
                        try
                        {
                            string[] nvValSplit = nv.Value.Split('\n');
                            if (nvValSplit.Length < 2)
                            {
                                continue;
                            }
                            
                            if (String.Compare(nvValSplit[0], nameValueArray[2]) == 0)
                            {
                                ClusterSettings.DeleteSetting(nv.Name, "public_url");

                                AddOperationAudit(AuditAction.AUDIT_DELETE_PUBURL, nameValueArray[2]);
                                break;
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
                else if (nameValueArray[1].ToLower() == LocFilReq.Text.ToLower())
                {
                    try
                    {
                        // For tickets the fields are owner id, path, email and ticket setting
                        // name, and the hash key is rebuilt from the path.
                        string OwnerIdStr = nameValueArray[0];
                        string ObjPath = nameValueArray[2];
                        string Email = nameValueArray[3];
                        string SettingKeyName = nameValueArray[4];
                        ClusterSettings.DeleteSetting(SettingKeyName, "reqfile_ticket");
                        
                        String token = "reqfile_" + ObjPath.GetHashCode();
                        ClusterSettings.DeleteUserSetting(new Guid(OwnerIdStr), SettingKeyName, token, "");

                        AddOperationAudit(AuditAction.AUDIT_DELETE_REQUEST_FILE, ObjPath + ";" + OwnerIdStr + ";" + Email);
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("[ShareReportPage]DelSelected_Click,ex:" + ex.ToString());
                    }    
                }
                else
                {

                    // For folder shares, the first field is passed as the id for ACL removal and
                    // lookup, and the fifth as the owner id when the share is removed after its
                    // last ACL is gone.
                    string OwnerIdStr = nameValueArray[0];
                    string ObjPath = nameValueArray[2];
                    string Email = nameValueArray[3];
                    string shareUidStr = nameValueArray[4];

                    GladPeerShare.PeerRemoveShareACL(new Guid(OwnerIdStr), Email);
                    AddOperationAudit(AuditAction.AUDIT_DELETE_SHARE_FOLDER, Email + ";" + ObjPath);

                    // Errors in the lookup or share removal are traced, so the remaining keys are
                    // still processed.
                    try
                    {
                        List<PeerShareACL> aclList = GladPeerShare.GetSharedObjectAcls(new Guid(OwnerIdStr));
                        if (aclList.Count == 0)
                        {
                            GladPeerShare.PeerRemoveShare(new Guid(shareUidStr), ObjPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("[ShareReportPage]DelSelected_Click,ex2:" + ex.ToString());
                    }
                }

                // Reloads after each processed key, so the last reload reflects all deletions.
                LoadPubFolders();
            }
        }

        protected void exportcsv_Click(object sender, EventArgs e)
        {
            // Page_Load bound this list earlier in the same postback, so it is the current
            // filtered list. Each recipient row of each share becomes one CSV line.
            List<PeerShare> NewSL = PubsRepeater.DataSource as List<PeerShare>;
            if (NewSL != null)
            {
                if (NewSL.Count != 0)
                {
                    int index = 0;
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append("\"Path\",\"Creator\",\"Created\",\"Recipient\",\"Permissions\",\"Expiration\"\n");

                    foreach (PeerShare pshare in NewSL)
                    {
                        // Repeater items follow NewSL order, so the same index finds the share's
                        // nested repeater.
                        Repeater userRepeater = PubsRepeater.Items[index].FindControl("UserRepeater") as Repeater;
                        if (userRepeater != null)
                        {
                            List<PeerShareACL> shareListAcls = userRepeater.DataSource as List<PeerShareACL>;

                            foreach (PeerShareACL nacl in shareListAcls)
                            {
                                sb.Append("\"");
                                // Each field is quoted, with embedded quotes doubled; for example,
                                // a"b becomes "a""b".
                                sb.Append(pshare.PathLocation.Replace("\"", "\"\""));
                                sb.Append("\",\"");
                                sb.Append(pshare.Memo.Replace("\"", "\"\""));
                                sb.Append("\",\"");
                                sb.Append(pshare.CreateTime.ToString().Replace("\"", "\"\""));
                                sb.Append("\",\"");
                                sb.Append(nacl.UserEmail.Replace("\"", "\"\""));
                                sb.Append("\",\"");
                                sb.Append(nacl.PublicLink.Replace("\"", "\"\""));
                                sb.Append("\",\"");
                                sb.Append(nacl.DisplayExpireTime.Replace("\"", "\"\""));

                                sb.Append("\"\n");
                            }
                        }
                        index++;
                        // Stops after 2001 shares: index reaches 2001 once item 2000 has been
                        // written.
                        if (index > 2000)
                        {
                            break;
                        }
                    }//foreach

                    // The UTF-8 bytes are sent with an exact Content-Length as an attachment named
                    // audit.csv.
                    Byte[] DownloadDataBytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());

                    Response.Clear();
                    Response.ClearHeaders();
                    Response.ClearContent();

                    Response.AddHeader("Content-Disposition", "attachment; filename=audit.csv");
                    Response.AddHeader("Content-Length", DownloadDataBytes.Length.ToString());
                    Response.ContentType = "text/csv";

                    Response.Flush();
                    Response.BinaryWrite(DownloadDataBytes);
                    // Response.End stops the page, so no HTML follows the file.
                    Response.End();
                }
            }
        }

        /// <summary>
        /// Has no work to do: Page_Load has already rerun LoadPubFolders with the posted search
        /// text before this handler runs.
        /// </summary>
        protected void BtnSearch_Click(object sender, EventArgs e)
        {

        }
    }
}
