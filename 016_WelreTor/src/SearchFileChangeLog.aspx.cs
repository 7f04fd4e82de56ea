/*
 * Searches the file change audit log, and either shows the hits in a repeater or sends them as a
 * CSV download. Page_Load checks the session and the audit permissions, then fills the field,
 * action and period drop-downs on the first request only. Button1_Click and exportcsv_Click both
 * read those drop-downs and make the same two choices: a per-user or a domain-wide query, and a
 * fixed period or a custom date range. Both then replace each entry's host id with a readable
 * client name. Field_SelectedIndexChanged swaps the free-text box for the action list when the
 * action field is chosen.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using user;
using System.Globalization;
using System.Collections.Generic;
using System.Text;

namespace WelreTor
{
public class SearchFileChangeLog : WebAppBasePage
{
    public List<ShareACL> m_AclList = null;
    /// <summary>
    /// Page_Load overwrites both permission flags on every request, right after the session check
    /// and before any handler runs.
    /// </summary>
    public bool m_ShowPolicy = true;
    public bool m_CanEdit = true;
    /// <summary>
    /// These hold the raw from_date and to_date strings of the last custom-range search; they stay
    /// null unless the custom period (value 0) was searched.
    /// </summary>
    public string m_ToDate = null;
    public string m_FromDate = null;

    /// <summary>
    /// The Localize controls supply the translated display texts for the list items built in
    /// Page_Load.
    /// </summary>
    protected Localize LocUsrEml;
    protected Localize LocFilNme;
    protected Localize LocAcn;
    protected Localize LocAddCmt;
    protected Localize LocCopFldFil;
    protected Localize LocCrtFld;
    protected Localize LocDltFil;
    protected Localize LocDltFld;
    protected Localize LocMovFil;
    protected Localize LocPrg;
    protected Localize LocPrgDltFil;
    protected Localize LocPrgDltFld;
    protected Localize LocPrgDtcFld;
    protected Localize LocMovFilFld;
    protected Localize LocRen;
    protected Localize LocSetPrm;
    protected Localize LocAccessFile;
    protected Localize LocUptFil;
    protected Localize LocUptDsc;
    protected Localize LocLst1Day;
    protected Localize LocLst5Dys;
    protected Localize LocLst10ys;
    protected Localize LocLst15Dys;
    protected Localize LocLst1Mth;
    protected Localize LocLst3Mth;
    protected Localize LocLst6Mth;
    protected Localize LocLst1Yer;
    protected Localize LocLst2Yer;
    protected Localize LocLst5Yer;
    protected Localize LocCtm;
    protected Label ResultCount;
    protected Label ErrorMsg;
    protected DropDownList LastDays;
    protected DropDownList Field;
    protected DropDownList ActionName;
    protected TextBox FileName;
    protected Button Button1;
    protected LinkButton exportcsv;
    protected Localize Localize1;
    protected Repeater PubsRepeater;

    protected void Page_Load(object sender, EventArgs e)
    {
    if (!IsValidSession)
    {
        Logout();
        return;
    }

    // Audit read permission gates the whole page; audit edit permission is only stored in
    // m_CanEdit.
    m_ShowPolicy = TestPerm(GladAclObjects.GLAD_AUDIT, GladAclFlags.GLAD_ACL_READ);
    m_CanEdit = TestPerm(GladAclObjects.GLAD_AUDIT, GladAclFlags.GLAD_ACL_EDIT);
    
    // A missing audit read right, or AllowMMC returning false, sends the user to the access-denied
    // page.
    if(m_ShowPolicy == false || AllowMMC() == false)
    {
        Response.Redirect("AccessDenied.aspx");
        return;
    }

    // The lists are filled only on the first request; on postback the handlers read the selections
    // the lists already hold, and filling them again would add each item twice.
    if (Page.IsPostBack)
        return;

        // Item order matters: the handlers test for index 1, the file name item, to choose the
        // non-exact domain search.
        Field.Items.Add(new ListItem(LocUsrEml.Text, "UserName"));
        Field.Items.Add(new ListItem(LocFilNme.Text, "ResolvedFileName"));
        Field.Items.Add(new ListItem(LocAcn.Text, "action"));

        // Each action item's value is the enum member name, which becomes the search condition
        // when the action field is chosen.
        ActionName.Items.Add(new ListItem(LocAddCmt.Text, FileSysOperationType.ADD_COMMENT.ToString()));
        ActionName.Items.Add(new ListItem(LocCopFldFil.Text, FileSysOperationType.COPY_FILE_FOLDER.ToString()));
        ActionName.Items.Add(new ListItem(LocCrtFld.Text, FileSysOperationType.CREATE_FOLDER.ToString()));
        ActionName.Items.Add(new ListItem(LocDltFil.Text, FileSysOperationType.DELETE_FILE.ToString()));
        ActionName.Items.Add(new ListItem(LocDltFld.Text, FileSysOperationType.DELETE_FOLDER.ToString()));
        ActionName.Items.Add(new ListItem(LocMovFil.Text, FileSysOperationType.MOVE_FILE.ToString()));
        ActionName.Items.Add(new ListItem(LocMovFilFld.Text, FileSysOperationType.MOVE_FILE_FOLDER.ToString()));
        ActionName.Items.Add(new ListItem(LocRen.Text, FileSysOperationType.RENAME.ToString()));
        ActionName.Items.Add(new ListItem(LocSetPrm.Text, FileSysOperationType.SET_PERM.ToString()));
        ActionName.Items.Add(new ListItem(LocAccessFile.Text, FileSysOperationType.ACCESSFILE.ToString()));
        ActionName.Items.Add(new ListItem(LocUptFil.Text, FileSysOperationType.UPLOAD_FILE.ToString()));
        ActionName.Items.Add(new ListItem(LocUptDsc.Text, FileSysOperationType.UPLOAD_DESCRIPTION.ToString()));

    
        ActionName.Items.Add(new ListItem(LocPrg.Text, FileSysOperationType.PURGE_PREVIOUS_FILE_VERSION.ToString()));
        ActionName.Items.Add(new ListItem(LocPrgDltFld.Text, FileSysOperationType.PURGE_DELETED_FOLDER.ToString()));
        ActionName.Items.Add(new ListItem(LocPrgDltFil.Text, FileSysOperationType.PURGED_DELETED_FILE.ToString()));
        ActionName.Items.Add(new ListItem(LocPrgDtcFld.Text, FileSysOperationType.PURGE_DETECTED_FOLDER.ToString()));


        // The values are day counts that the handlers read with int.Parse; month and year entries
        // use fixed counts, e.g. 3 months is 92 and 5 years is 1830.
        LastDays.Items.Add(new ListItem(LocLst1Day.Text, "1"));
        LastDays.Items.Add(new ListItem(LocLst5Dys.Text, "5"));
        LastDays.Items.Add(new ListItem(LocLst10ys.Text, "10"));
        LastDays.Items.Add(new ListItem(LocLst15Dys.Text, "15"));
        LastDays.Items.Add(new ListItem(LocLst1Mth.Text, "31"));
        LastDays.Items.Add(new ListItem(LocLst3Mth.Text, "92"));
        LastDays.Items.Add(new ListItem(LocLst6Mth.Text, "183"));
        LastDays.Items.Add(new ListItem(LocLst1Yer.Text, "366"));
        LastDays.Items.Add(new ListItem(LocLst2Yer.Text, "732"));
        LastDays.Items.Add(new ListItem(LocLst5Yer.Text, "1830"));
        // The custom item's 0 sends the handlers to the from_date/to_date range instead of a day
        // count.
        LastDays.Items.Add(new ListItem(LocCtm.Text, "0")); //Custom
    
        // The action list stays hidden until Field_SelectedIndexChanged picks the action field, so
        // the text box is the input shown by default.
        ActionName.Visible = false;
    }

    /// <summary>
    /// Runs the on-screen search and binds the result to PubsRepeater; a null result counts as
    /// nothing found, and any other list is tidied before display.
    /// </summary>
    protected void Button1_Click(object sender, EventArgs e)
    {
        string SearchCondition = FileName.Text;
        // The compare ignores case; when the action field is chosen, the selected enum name
        // replaces the typed text as the search condition.
        if (String.Compare(Field.SelectedItem.Value, "action", true) == 0)
            SearchCondition = ActionName.SelectedItem.Value;

       
        int LDays = int.Parse(LastDays.SelectedItem.Value);

        // new Guid throws on a session id that is not a valid GUID string, before any search runs.
        Guid UserId = new Guid(SessionUserId);
        bool UseDomain = false;
        // Admins search the whole domain; non-admins holding change-log read also get the domain
        // search, with UserId switched to the domain admin's id.
        if (SessionIsAdmin)
            UseDomain = true;
       
        if (SessionIsAdmin == false)
            if (TestPerm(GladAclObjects.GLAD_CHANGE_LOG, GladAclFlags.GLAD_ACL_READ))
            {
                UserId = new Guid(GladCloudDomain.GetDomainAdminId(SessionDomainId));
                UseDomain = true;
            }


        List<GladFileChangeEntry> l = null;
        

        //1-31  92-3 months   183-6 months  366 12 months   732 24 months    1830 five years
   
        if (LDays == 0)
        {

            //Custom day picker for audit
            try
            {
                //ParseExact as Invariant culture to avoid issues with positions of days and months in a date that differ for issues in US and other countries
                String from = Request.Params.Get("from_date");
                String to = Request.Params.Get("to_date");

                m_ToDate = to;
                m_FromDate = from;

                // ParseExact throws on a missing or malformed date, and the catch then shows the
                // exception message in ErrorMsg and leaves the repeater unbound.
                DateTime fromDate = DateTime.ParseExact(from, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                // Moves the end of the range to the last second of that day so the day itself is
                // included: a to_date that parses to midnight of day D becomes D at 23:59:59,
                // while from_date stays at midnight.
                toDate = toDate.AddHours(23); toDate = toDate.AddMinutes(59); toDate = toDate.AddSeconds(59);

                // Only the per-user search takes UserId; the domain searches receive the session
                // domain alone.
                if (UseDomain == false)
                    l = GladDBFileChangeLog.SearchEx(new Guid(SessionDomainId), UserId, Field.SelectedItem.Value, SearchCondition, 0, 100, fromDate, toDate);
                else
                {
                    // Index 1, the file name item, goes to SearchDomainEx; user email and action
                    // go to SearchDomainExactEx.
                    if (Field.SelectedIndex == 1)
                        l = GladDBFileChangeLog.SearchDomainEx(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, fromDate, toDate);
                    else
                        l = GladDBFileChangeLog.SearchDomainExactEx(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, fromDate, toDate);
                }
            }
            catch (Exception ex)
            {
                ErrorMsg.Text = ex.Message;
                return;
            }

        }
        else
        {

            // The fixed-period path mirrors the custom one, passing LDays where the custom path
            // passes the date range.
            if (UseDomain == false)
                l = GladDBFileChangeLog.Search(new Guid(SessionDomainId), UserId, Field.SelectedItem.Value, SearchCondition, 0, 100, LDays);
            else
            {


                if (Field.SelectedIndex == 1)
                    l = GladDBFileChangeLog.SearchDomain(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, LDays);
                else
                    l = GladDBFileChangeLog.SearchDomainExact(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, LDays);

            }
        }

        // A null result shows the localized not-found message; an empty list is then bound so the
        // repeater shows no rows.
        if (l == null)
        {
            ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Not_found");

            l = new List<GladFileChangeEntry>();
            PubsRepeater.DataSource = l;
            PubsRepeater.DataBind();
            return;
        }
        else
        {
            //Build device lookup table
            Dictionary<string, string> DeviceDic = new Dictionary<string, string>();

            // DeviceDic caches one device name per host id, so GetDevice runs once for each
            // distinct id, and an id with no device record maps to itself. A null, empty or
            // unknown host id is labelled as a web or legacy client.
            foreach (GladFileChangeEntry item in l)
            {
                if (!String.IsNullOrEmpty(item.HostId))
                {
                    if (item.HostId == "unknown")
                        item.HostId = "Web/Legacy Client";
                    else
                    {
                        if (!DeviceDic.ContainsKey(item.HostId))
                        {
                            GladDBDeviceNode node = GladDBDevices.GetDevice(item.HostId);

                            if (node != null)
                            {
                                DeviceDic[item.HostId] = node.HostName;
                            }
                            else
                            {
                                DeviceDic[item.HostId] = item.HostId;
                            }
                        }

                        item.HostId = DeviceDic[item.HostId];
                    }
                }
                else
                {
                    item.HostId = "Web/Legacy Client";  //Null value causing counter problem
                }

                if (item.HostId == "unkown") //typo-ed
                    item.HostId = "Web/Legacy Client";

                // For updatedescription entries the trace text is blanked, and the folder-log
                // marker segment is cut from both file names before display.
                if (item.Action == "updatedescription")
                {
                    item.Trace = "";

                    item.FileName = item.FileName.Replace("/$$fodlerlog$$", "");
                    item.ResolvedFileName = item.ResolvedFileName.Replace("/$$fodlerlog$$", "");
                }
            }


            ErrorMsg.Text = "";
            // The count is put directly in front of the localized suffix text, with nothing added
            // between them.
            ResultCount.Text = l.Count + (string)GetLocalResourceObject("SearchAuditPage_Button1_Click__Item_s__found");
            PubsRepeater.DataSource = l;
            PubsRepeater.DataBind();
        }

    }
    /// <summary>
    /// Shows exactly one of the two condition inputs: the action list for the action field, the
    /// text box for any other field.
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
    /// Repeats the Button1_Click search with the same inputs and branches, but writes the rows to a
    /// CSV attachment instead of binding them. Unlike Button1_Click, it refuses a search phrase
    /// that starts with an asterisk, showing a message and binding an empty list before any query
    /// runs.
    /// </summary>
    protected void exportcsv_Click(object sender, EventArgs e)
    {
        
        string SearchCondition = FileName.Text;
        if (String.Compare(Field.SelectedItem.Value, "action", true) == 0)
            SearchCondition = ActionName.SelectedItem.Value;

        if(SearchCondition.StartsWith("*"))
        {
            ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Search_phrase_can_not_start_with");

            List<GladSearchResultNode> ll2 = new List<GladSearchResultNode>();
            PubsRepeater.DataSource = ll2;
            PubsRepeater.DataBind();
            return;
        }

        int LDays = int.Parse(LastDays.SelectedItem.Value);

        Guid UserId = new Guid(SessionUserId);
        bool UseDomain = false;
        if (SessionIsAdmin)
            UseDomain = true;
      
        if (SessionIsAdmin == false)
            if (TestPerm(GladAclObjects.GLAD_CHANGE_LOG, GladAclFlags.GLAD_ACL_READ))
            {
                UserId = new Guid(GladCloudDomain.GetDomainAdminId(SessionDomainId));
                UseDomain = true;
            }


        List<GladFileChangeEntry> l = null;


        // The custom-range and fixed-period branches match Button1_Click step for step, including
        // the 23:59:59 end of the last day.
        if (LDays == 0)
        {

            //Custom day picker for audit
            try
            {
                String from = Request.Params.Get("from_date");
                String to = Request.Params.Get("to_date");

                m_ToDate = to;
                m_FromDate = from;

                // The same picker format as the on-screen search.
                DateTime fromDate = DateTime.ParseExact(from, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                DateTime toDate = DateTime.ParseExact(to, "MM/dd/yyyy", CultureInfo.InvariantCulture);
                toDate = toDate.AddHours(23); toDate = toDate.AddMinutes(59); toDate = toDate.AddSeconds(59);

                if (UseDomain == false)
                    l = GladDBFileChangeLog.SearchEx(new Guid(SessionDomainId), UserId, Field.SelectedItem.Value, SearchCondition, 0, 100, fromDate, toDate);
                else
                {
                    if (Field.SelectedIndex == 1)
                        l = GladDBFileChangeLog.SearchDomainEx(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, fromDate, toDate);
                    else
                        l = GladDBFileChangeLog.SearchDomainExactEx(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, fromDate, toDate);
                }
            }
            catch (Exception ex)
            {
                ErrorMsg.Text = ex.Message;
                return;
            }
            
        }
        else
        {

            if (UseDomain == false)
                l = GladDBFileChangeLog.Search(new Guid(SessionDomainId), UserId, Field.SelectedItem.Value, SearchCondition, 0, 100, LDays);
            else
            {


                if (Field.SelectedIndex == 1)
                    l = GladDBFileChangeLog.SearchDomain(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, LDays);
                else
                    l = GladDBFileChangeLog.SearchDomainExact(new Guid(SessionDomainId), Field.SelectedItem.Value, SearchCondition, 0, 100, LDays);

            }
        }

        if (l == null)
        {

            ErrorMsg.Text = (string)GetLocalResourceObject("SearchAuditPage_Button1_Click_Not_found");

            l = new List<GladFileChangeEntry>();
            PubsRepeater.DataSource = l;
            PubsRepeater.DataBind();
            return;
        }
        else
        {
            //Build device lookup table
            Dictionary<string, string> DeviceDic = new Dictionary<string, string>();

            // With zero rows nothing is written, so the postback renders the page as usual, with
            // no download and no message.
            if (l.Count != 0)
            {
                int a = 0;


                //Build the data from result
                StringBuilder str = new StringBuilder();
                // The header names eight columns; each row below must append eight values in the
                // same order, separated by commas and ended by a newline.
                str.Append("User Email,Action,Relative File Name,Absolute File Name,Notes,Client Name,Time,Local Time (Web Server)\n");
                foreach (GladFileChangeEntry item in l)
                {
                    a++;

                    // User email and action are written bare. File names and notes are wrapped in
                    // quotes with any inner quote doubled, so a name a"b becomes "a""b" and commas
                    // inside it stay in one cell.
                    str.Append(item.UserEmail);
                    str.Append(",");
                    str.Append(item.Action);
                    str.Append(",\"");
                    str.Append(item.FileName.Replace("\"", "\"\""));
                    str.Append("\",\"");
                    str.Append(item.ResolvedFileName.Replace("\"", "\"\""));      
                    str.Append("\",\"");
                
                    str.Append(item.Trace.Replace("\"", "\"\""));
                    str.Append("\"");

                    // This is the same host id resolution as the on-screen search, done per row
                    // before the client column is written.
                    if (!String.IsNullOrEmpty(item.HostId))
                    {
                        if (item.HostId == "unknown")
                            item.HostId = "Web/Legacy Client";
                        else
                        {
                            if (!DeviceDic.ContainsKey(item.HostId))
                            {
                                GladDBDeviceNode node = GladDBDevices.GetDevice(item.HostId);

                                if (node != null)
                                {
                                    DeviceDic[item.HostId] = node.HostName;
                                }
                                else
                                {
                                    DeviceDic[item.HostId] = item.HostId;
                                }
                            }

                            item.HostId = DeviceDic[item.HostId];
                        }
                    }
                    else
                    {
                        item.HostId = "Web/Legacy Client";
                    }

                    // The client name is wrapped in quotes like the file names.
                    str.Append(",\"");
                    str.Append(item.HostId);
                 
               

                    str.Append("\",");
                    // Both time values are appended unquoted, in their default string form.
                    str.Append(item.TraceTime);
                    str.Append(",");
                    str.Append(item.TraceLocalTime);
                 

                    str.Append("\n");
                }

                // German cultures get UTF-16 big-endian output, after its byte-order mark so that
                // spreadsheet programs read it as such; all others get UTF-8 without one.
                bool isGerman = UICulture.Equals("German") || UICulture.Equals("German (Switzerland)");

                // Content-Length below is taken from this byte array, so for German output it also
                // counts the two-byte order mark.
                byte[] arr;
                if (isGerman)
                {
                    arr = System.Text.Encoding.BigEndianUnicode.GetPreamble().Concat(System.Text.Encoding.BigEndianUnicode.GetBytes(str.ToString())).ToArray();
                }
                else
                {
                    arr = System.Text.Encoding.UTF8.GetBytes(str.ToString());
                }

                // Everything buffered so far, headers included, is dropped, so the response
                // carries only the CSV bytes and the headers set below.
                Response.Clear();
                Response.ClearHeaders();
                Response.ClearContent();
                Response.AddHeader("Content-Disposition", "attachment; filename=audit.csv");
                Response.AddHeader("Content-Length", arr.Length.ToString());
                Response.ContentType = "text/csv";
                Response.Flush();
                Response.BinaryWrite(arr);
                // Response.End stops the rest of the page lifecycle, so no page markup is added
                // after the file bytes.
                Response.End();
            }
        }


    }
}
}
