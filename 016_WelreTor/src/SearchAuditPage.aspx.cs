/*
 * Runs an audit-log search page. Page_Load checks the session, audit read permission and AllowMMC,
 * then on the first request fills the field, action and time-window drop-downs. Button1_Click and
 * exportcsv_Click both read the same three selections, build a search term and earliest time, and
 * call GladAuditTraceMgr.Search. Button1_Click binds the filtered results to PubsRepeater, and
 * exportcsv_Click streams every returned entry as a CSV download. Field_SelectedIndexChanged swaps
 * the text box for the action list, and CsvField quotes values for the export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

namespace WelreTor
{
    public partial class SearchAuditPage : WebAppBasePage 
    {
        public List<user.ShareACL> m_AclList = null;

        /// <summary>
        /// Both flags start true and are overwritten on every request that passes the session
        /// check; m_ShowPolicy decides whether the page is shown at all.
        /// </summary>
        public bool m_ShowPolicy = true;
        public bool m_CanEdit = true;

        
        /// <summary>
        /// Permission checks run on every request, postbacks included, but the lists are filled
        /// only on the first request.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (IsValidSession == false)
            {
                Logout();
                return;
            }

            // Read permission on the audit object gates the page, and edit permission is kept in
            // m_CanEdit.
            m_ShowPolicy = TestPerm(user.GladAclObjects.GLAD_AUDIT, user.GladAclFlags.GLAD_ACL_READ);
            m_CanEdit = TestPerm(user.GladAclObjects.GLAD_AUDIT, user.GladAclFlags.GLAD_ACL_EDIT);

            if (m_ShowPolicy == false)
            {
                Response.Redirect("/namespace/index.htm");
                return;
            }

            // A user with read permission is still sent to the index page unless AllowMMC returns
            // true.
            if (AllowMMC() == false)
            {
                Response.Redirect("/namespace/index.htm");
                return;
            }

            // On postback the list items come back from view state, so adding them again would
            // duplicate every entry.
            if (Page.IsPostBack == true)
                return;

            // These values are the field keys passed to GladAuditTraceMgr.Search, and "action" is
            // the value both handlers compare against to take the term from ActionName.
            Field.Items.Add(new ListItem(LocUsrEml.Text, "useremail"));
            Field.Items.Add(new ListItem(LocUsrNme.Text, "fullname"));
            Field.Items.Add(new ListItem(LocTrcCnt.Text, "traces"));
            Field.Items.Add(new ListItem(LocAct.Text, "action"));

            // Each value is the enum member name from ToString, for example "ADD_USER", and it
            // becomes the search term when the field is "action".
            ActionName.Items.Add(new ListItem(LocPubTemFld.Text, user.AuditAction.PUBLISH_TEMPLATEFOLDER.ToString()));
            ActionName.Items.Add(new ListItem(LocEdtTemFld.Text, user.AuditAction.EDIT_TEMPLATEFOLDER.ToString()));
            ActionName.Items.Add(new ListItem(LocAddGstUsr.Text, user.AuditAction.ADD_GUEST_USER.ToString()));
            ActionName.Items.Add(new ListItem(LocSndShrEml.Text, user.AuditAction.SHARETOEMAIL_EXECUTED.ToString()));
            ActionName.Items.Add(new ListItem(LocStpShr.Text, user.AuditAction.STOP_SHARE.ToString()));
            ActionName.Items.Add(new ListItem(LocStrShr.Text, user.AuditAction.START_SHARE.ToString()));
            ActionName.Items.Add(new ListItem(LocPurgeShare.Text, user.AuditAction.PURGE_SHARE.ToString()));
            ActionName.Items.Add(new ListItem(LocCrtReqFil.Text, user.AuditAction.FILE_REQUEST_CREATE.ToString()));
            ActionName.Items.Add(new ListItem(LocUpdReqFil.Text, user.AuditAction.FILE_REQUEST_UPDATE.ToString()));
            ActionName.Items.Add(new ListItem(LocSndReqFilEml.Text, user.AuditAction.FILE_REQUEST_EMAIL.ToString()));
            ActionName.Items.Add(new ListItem(LocDltReqFil.Text, user.AuditAction.FILE_REQUEST_DELETE.ToString()));
            ActionName.Items.Add(new ListItem(LocAddUsr.Text, user.AuditAction.ADD_USER.ToString()));
            ActionName.Items.Add(new ListItem(LocAddGrp.Text, user.AuditAction.ADD_GROUP.ToString()));
            ActionName.Items.Add(new ListItem(LocEdtGrp.Text, user.AuditAction.EDIT_GROUP.ToString()));
            ActionName.Items.Add(new ListItem(LocDltGrp.Text, user.AuditAction.DELETE_GROUP.ToString()));
            ActionName.Items.Add(new ListItem(LocEdtDgtAdmLst.Text, user.AuditAction.EDIT_DIGITALADMIN_LIST.ToString()));
            ActionName.Items.Add(new ListItem(LocUnpTemFld.Text, user.AuditAction.UNPUBLISH_TEMPLATEFOLDER.ToString()));
            ActionName.Items.Add(new ListItem(LocDltUsr.Text, user.AuditAction.DELETE_USER.ToString()));
            ActionName.Items.Add(new ListItem(LocPgeUsrStg.Text, user.AuditAction.PAGE_USER_SETTINGS.ToString()));
            ActionName.Items.Add(new ListItem(LocDltGstUsr.Text, user.AuditAction.DELETE_GUEST_USER.ToString()));
            ActionName.Items.Add(new ListItem(LocCrtVrsFld.Text, user.AuditAction.CREATE_VERSIONFOLDER.ToString()));
            ActionName.Items.Add(new ListItem(LocAtcCldStg.Text, user.AuditAction.EDIT_CLOUDSTORAGE_ADMIN_SETTINGS.ToString()));
            ActionName.Items.Add(new ListItem(LocAtcLocStg.Text, user.AuditAction.EDIT_LOCALSTORAGE_ADMIN_SETTINGS.ToString()));
            ActionName.Items.Add(new ListItem(LocEblPbcLnk.Text, user.AuditAction.ENABLE_PUBLIC_LINK_ADMIN_SETTINGS.ToString()));
            ActionName.Items.Add(new ListItem(LocDisPbcLnk.Text, user.AuditAction.DISABLE_PUBLIC_LINK_ADMIN_SETTINGS.ToString()));
            ActionName.Items.Add(new ListItem(LocFldLgn.Text, user.AuditAction.FAIL_WEBAPP_LOGIN.ToString()));
            ActionName.Items.Add(new ListItem(LocScsLgn.Text, user.AuditAction.SUCCESS_WEBAPP_LOGIN.ToString()));
            ActionName.Items.Add(new ListItem(LocCltFldLgn.Text, user.AuditAction.FAIL_CLIENT_LOGIN.ToString()));
            ActionName.Items.Add(new ListItem(LocCltScsLgn.Text, user.AuditAction.SUCCESS_CLIENT_LOGIN.ToString()));
            ActionName.Items.Add(new ListItem(LocAddUsrGrpWhtLst.Text, user.AuditAction.ADD_USERGROUP_FOR_WEBAPP.ToString()));
            ActionName.Items.Add(new ListItem(LocDltUsrGrpWhtLst.Text, user.AuditAction.DELETE_USERGROUP_FOR_WEBAPP.ToString()));
            ActionName.Items.Add(new ListItem(LocAddUsrGrpDisLst.Text, user.AuditAction.ADD_USERGROUP_FOR_CLIENT.ToString()));
            ActionName.Items.Add(new ListItem(LocDltUsrGrpDisLst.Text, user.AuditAction.DELETE_USERGROUP_FOR_CLIENT.ToString()));
            ActionName.Items.Add(new ListItem(LocChgAtvDirStg.Text, user.AuditAction.CHANGE_ACTIVEDIRECTORY_SETTING.ToString()));
            ActionName.Items.Add(new ListItem(LocDwdShrFil.Text, user.AuditAction.DOWLOAD_SHAREFILE.ToString()));
            ActionName.Items.Add(new ListItem(LocUsrAdInfChg.Text, user.AuditAction.SYNC_USER_INFO.ToString()));
            ActionName.Items.Add(new ListItem(LocDvcDis.Text, user.AuditAction.DEVICE_DISABLE.ToString()));
            ActionName.Items.Add(new ListItem("Device force signout", user.AuditAction.DEVICE_FORCE_SIGNOUT.ToString()));

            // Stays hidden until Field_SelectedIndexChanged sees "action"; the FileName text box
            // is the default input.
            ActionName.Visible = false;

            // Each value is a day count subtracted from now to get the earliest trace time, and
            // the last entry uses 3650 days, about ten years.
            LastDays.Items.Add(new ListItem(LocLst5Dys.Text, "5"));
            LastDays.Items.Add(new ListItem(LocLst10Dys.Text, "10"));
            LastDays.Items.Add(new ListItem(LocLst30Dys.Text, "30"));
            LastDays.Items.Add(new ListItem(LocLst3Mth.Text, "90"));
            LastDays.Items.Add(new ListItem(LocLst6Mth.Text, "180"));
            LastDays.Items.Add(new ListItem(LocLst1Yer.Text, "365"));
            LastDays.Items.Add(new ListItem(LocLst2Yer.Text,"730"));
            LastDays.Items.Add(new ListItem(LocAllRec.Text,"3650"));
            // The first entry, 5 days, is the default window.
            LastDays.SelectedIndex = 0;
        }

        /// <summary>
        /// Hides the export link first and shows it again only when the search returns entries, so
        /// a failed or empty search never leaves it offered.
        /// </summary>
        protected void Button1_Click(object sender, System.EventArgs e)
        {
            string term = FileName.Text;

            exportcsv.Visible = false;

            // The compare ignores case, and for the action field the enum name chosen in
            // ActionName replaces whatever is typed in FileName.
            if (String.Compare(Field.SelectedItem.Value, "action", true) == 0)
                term = ActionName.SelectedItem.Value;

            // A term such as "*abc" is rejected before any search, and the repeater is bound to an
            // empty list so earlier results disappear.
            if (term.StartsWith("*") == true)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Search_phrase_can_not_start_with");
                List<user.GladSearchResultNode> empty = new List<user.GladSearchResultNode>();
                PubsRepeater.DataSource = empty;
                PubsRepeater.DataBind();
                return;
            }

            DateTime earliestTime = DateTime.Now;
            int offsetdays = 10;
            // TryParse sets offsetdays to 0 when the value is not a number, which overwrites the
            // default of 10; with "30" selected, earliestTime becomes now minus 30 days.
            int.TryParse(LastDays.SelectedValue, out offsetdays);
           
            earliestTime = DateTime.Now.AddDays(-offsetdays);

            // The session ids are parsed with the Guid constructor, so a string that is not in
            // Guid format throws FormatException here.
            List<user.GladAuditEntry> traces = user.GladAuditTraceMgr.Search(new System.Guid (SessionDomainId),new System.Guid(SessionUserId), Field.SelectedItem.Value, term, 0, 100,earliestTime);

            // A null result is shown as not found and the repeater is emptied, while ResultCount
            // keeps its previous text.
            if (traces == null)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Not_found");
                traces = new List<user.GladAuditEntry>();
                PubsRepeater.DataSource = traces;
                PubsRepeater.DataBind();
                return;
            }

            List<user.GladAuditEntry> normalTrace = new List<user.GladAuditEntry>();

            if (traces.Count != 0)
            {
                // The link depends on the raw result count, so it is shown even when the filter
                // below skips every entry.
                exportcsv.Visible = true;
                
                foreach (user.GladAuditEntry singleTrace in traces)
                {
                    // Entries with user email "cloudmon" and an action starting with "used_" are
                    // left off the screen; exportcsv_Click does not apply this filter, so its row
                    // count can be higher.
                    if (singleTrace.UserEmail == "cloudmon" && singleTrace.Action.StartsWith("used_") == true)
                        continue;

                    try
                    {
                        // If TraceTime does not parse, the exception is swallowed and the entry is
                        // still listed with TraceLocalTime unchanged.
                        singleTrace.TraceLocalTime = DateTime.Parse(singleTrace.TraceTime).ToLocalTime().ToString();
                    }
                    catch (Exception)
                    {
                    }
                    normalTrace.Add(singleTrace);
                }
            }

            ErrorMsg.Text = "";
            // The count is taken after filtering, so 100 returned entries with 3 skipped shows
            // "97" followed by the localized suffix.
            ResultCount.Text = normalTrace.Count.ToString() + (string)GetLocalResourceObject("SearchAuditPage_Button1_Click__Item_s__found");
            PubsRepeater.DataSource = normalTrace;
            PubsRepeater.DataBind();
        }

        /// <summary>
        /// Only the visibility of the inputs changes here; both handlers choose the term by Field's
        /// value, not by which control is visible.
        /// </summary>
        protected void Field_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (String.Compare(Field.SelectedItem.Value, "action", true) == 0)
            {
                FileName.Visible = false;
                ActionName.Visible = true;
            }
            else
            {
                FileName.Visible = true;
                ActionName.Visible = false;
            }
        }

        /// <summary>
        /// Returns null, and any value without a comma, quote, CR or LF, unchanged; otherwise it
        /// doubles the inner quotes and wraps the value, so a"b,c becomes "a""b,c".
        /// </summary>
        private static string CsvField(string value)
        {
            if (value == null || value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) == -1)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Repeats the term building, star check and search so that the file reflects the current
        /// selections, and writes every returned entry without the on-screen filter.
        /// </summary>
        protected void exportcsv_Click(object sender, EventArgs e)
        {
            string term = FileName.Text;

            if (String.Compare(Field.SelectedItem.Value, "action", true) == 0)
                term = ActionName.SelectedItem.Value;

            if (term.StartsWith("*") == true)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Search_phrase_can_not_start_with");
                List<user.GladSearchResultNode> empty = new List<user.GladSearchResultNode>();
                PubsRepeater.DataSource = empty;
                PubsRepeater.DataBind();
                return;
            }

            DateTime earliestTime = DateTime.Now;
            int offsetdays = 10;
            int.TryParse(LastDays.SelectedValue, out offsetdays);

            earliestTime = DateTime.Now.AddDays(-offsetdays);

            List<user.GladAuditEntry> traces = user.GladAuditTraceMgr.Search(new System.Guid(SessionDomainId), new System.Guid(SessionUserId), Field.SelectedItem.Value,term, 0, 100,earliestTime);

            if (traces == null)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Not_found");
                traces = new List<user.GladAuditEntry>();
                PubsRepeater.DataSource = traces;
                PubsRepeater.DataBind();
                return;
            }

            // With no entries nothing is written and the page renders as a normal postback.
            if (traces.Count == 0)
                return;

            StringBuilder sb = new StringBuilder();

            // field headers

            sb.Append("Action,Trace,Time,Server Time,User Email,Full Name\n");

            // Columns follow the header order: Time is the raw TraceTime, and Server Time is its
            // local parse, or "NA" when it does not parse.
            foreach (user.GladAuditEntry singleTrace in traces)
            {
                sb.Append(CsvField(singleTrace.Action));
                sb.Append(",\"");
                // The Trace field is wrapped in double quotes, and any quotes inside it are
                // replaced with &quot; so they cannot close the field early.
                sb.Append(singleTrace.Trace.Replace("\"", "&quot;"));
                sb.Append("\",");
                sb.Append(singleTrace.TraceTime);
                sb.Append(",");

                try
                {
                    sb.Append(DateTime.Parse(singleTrace.TraceTime).ToLocalTime().ToString());
                }
                catch (Exception)
                {
                    sb.Append("NA");
                }

                sb.Append(",");
                sb.Append(CsvField(singleTrace.UserEmail));
                sb.Append(",");
                sb.Append(CsvField(singleTrace.FullName));               
                sb.Append("\n");
            }

            // Encoding comes first so that Content-Length is the UTF-8 byte count rather than the
            // character count; "é", for example, counts as two bytes.
            byte[] DataBuffer = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
            // These calls discard anything the page has already buffered, so only the CSV headers
            // and bytes are sent.
            Response.Clear();
            Response.ClearHeaders();
            Response.ClearContent();
       
            Response.AddHeader("Content-Disposition", "attachment; filename=audit.csv");
            Response.AddHeader("Content-Length", DataBuffer.Length.ToString());
            Response.ContentType = "text/csv";
 
            Response.Flush();
            Response.BinaryWrite(DataBuffer);
            // Ending the response stops the page lifecycle, so no page markup is appended after
            // the CSV bytes.
            Response.End();
        }
    }
}
