/*
 * Shows the stored versions of one file and lets the user upload a new version, delete a version
 * or restore one. On the first request, Page_Load decodes the path from the "f" query value and
 * may put it under the root versioned folder. It also reads the portal time-zone policy into view
 * state and then calls LoadVersionList. LoadVersionList asks the storage client for the versions,
 * turns their times into relative text, resolves user names, orders the versions newest first
 * through DuplicateKeyComparerEx and binds them to the repeater. The delete and restore postbacks
 * act on the path in VersionUrl and reload the list, while the upload streams the file to a local
 * HTTP endpoint and redirects back to this page. FullPath's text, CanWrite and the time-zone parts
 * carry state across postbacks.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using GladNameSpaceLib;
using System.Collections.Generic;
using System.Diagnostics;
using VelteZo;
using System.Net;

namespace WelreTor
{
    public partial class FileVersion : WebAppBasePage
    {
        /// <summary>
        /// Set when the file path contains a fixed GUID string, checked on every load and again
        /// once the path is first stored in FullPath.
        /// </summary>
        public bool Impersonated = false;
        /// <summary>
        /// Starts as "fileunknown" and is replaced by the SuffixMap class of the path only when the
        /// "f" value passes the checks in Page_Load.
        /// </summary>
        public string FileClass = "fileunknown";

        /// <summary>
        /// Kept in view state so it survives postbacks. It reads false until LoadVersionList copies
        /// the flag from a successful version-list result.
        /// </summary>
        public bool CanWrite
        {
            get
            {
                if (ViewState["CanWrite"] == null)
                    return false;

                return (Boolean)ViewState["CanWrite"];
            }
            set
            {
                ViewState["CanWrite"] = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsValidSession)
            {
                Logout();
            }
            else
            {
                // On a postback FullPath has already been restored from view state at this point,
                // so the flag is recomputed before the early return below.
                if (FullPath.Text.Contains("37EFFB87-BB09-424B-A600-C63EEE0498E7"))
                {
                    Impersonated = true;
                }

                if (Page.IsPostBack)
                    return;

                try
                {
                    // Only when the y-glad-state cookie is missing or empty, and a non-empty
                    // y-glad-token cookie and an "lu" query value are both present, is the session
                    // initialised from the token. Any exception, such as a missing token cookie,
                    // is swallowed so the page still loads.
                    if (Request.Cookies["y-glad-state"] == null || string.IsNullOrEmpty(Request.Cookies["y-glad-state"].Value))
                    {
                        string token = Request.Cookies["y-glad-token"].Value;
                        if (string.IsNullOrEmpty(token) == false)
                        {
                            string login = Request.QueryString["lu"];
                            if (string.IsNullOrEmpty(login) == false)
                                InitFromCookie(token);
                        }
                    }
                }
                catch (Exception)
                { }

                string p = Request.QueryString["f"];

                // The query string uses substitute characters: '|' for '#', ':' for '+', '*' for
                // '&', '^' for '%'. AddNewVersion_Click applies the reverse of all four when
                // it redirects.
                if (p != null)
                    p = p.Replace('|', '#').Replace(':', '+').Replace('*', '&').Replace('^', '%');

                // A missing path, or one with a double quote or angle bracket, becomes empty. In
                // that case FullPath is not set and no version list is loaded.
                if (p == null || ((p.IndexOf('"') != -1) || (p.IndexOf('<') != -1) || (p.IndexOf('>') != -1) || (p.IndexOf('*') != -1)))
                {
                    p = "";
                }
                else
                {
                    Guid SessionDomainIdG = new Guid(SessionDomainId);

                    Guid HomeServiceId = user.Common.HomeStorageServiceGuid;

                    string StorageSetting = user.ClusterSettings.GetSingleUserSetting(SessionDomainIdG, HomeServiceId.ToString(), "service_storage");

                    user.VelteZoDescriptor descGKStorage = new user.VelteZoDescriptor();
                    descGKStorage.fromXml(StorageSetting);

                    // The root-folder prefix is only considered when the storage descriptor does
                    // not report in-place versioning and the domain forces versioning.
                    if (descGKStorage.IsInplaceVersioned() == false)
                    {
                        // A path whose only slash is the leading one, for example "/a.txt",
                        // becomes "/" + root folder + "/a.txt". A path with no slash gets the same
                        // shape from the next check.
                        if (p.LastIndexOf('/') == 0)
                        {
                            if (user.GladTeamControl.ForceVersioned(new Guid(SessionDomainId)) == true)
                                p = "/" + user.Common.RootVersionedFolderGuidStr + p;
                        }

                        if (-1 == p.LastIndexOf('/'))
                        {
                            if (user.GladTeamControl.ForceVersioned(new Guid(SessionDomainId)) == true)
                                p = "/" + user.Common.RootVersionedFolderGuidStr + "/" + p;
                        }
                    }


                    FullPath.Text = p;
                    FullPath.Visible = false;
                    if (FullPath.Text.Contains("37EFFB87-BB09-424B-A600-C63EEE0498E7"))
                    {
                        Impersonated = true;
                    }

                    string[] splitpath = p.Split('/');
                    // The last path segment is what the page shows. A path ending in '/' therefore
                    // displays an empty name.
                    DisplayPath.Text = splitpath[splitpath.Length - 1];

                    FileClass = SuffixMap.GetFileClass(p);


                    // The policy is read on the first load only. Postbacks reach LoadVersionList
                    // with the three parts already in view state from this step.
                    string utcSetting = user.ClusterSettings.GetSingleUserSetting(new Guid(SessionDomainId), "WebPortalUTCTimeZone", "group_policy");

                    if (string.IsNullOrEmpty(utcSetting) == false)
                    {
                        try
                        {
                            string cString = utcSetting.Replace("UTC+", "").Replace("UTC-", "");
                            string[] cstrArray = cString.Split(':');

                            // Text without exactly one colon after the prefix is removed stores
                            // nothing, so LoadVersionList falls back to the server's local time
                            // zone.
                            if (cstrArray.Length == 2)
                            {
                                ViewState["utcSign"] = 1;
                                ViewState["utcHourOffset"] = cstrArray[0];
                                ViewState["utcMinuteOffset"] = cstrArray[1];

                                // The sign is inverted on purpose. "UTC+05:30" stores sign -1,
                                // hour "05" and minute "30", and both parts are negated later when
                                // they are applied.
                                if (utcSetting.StartsWith("UTC+") == true)
                                    ViewState["utcSign"] = -1;
                            }
                        }
                        catch (Exception exc)
                        {
                            System.Diagnostics.Trace.WriteLine(exc.ToString());
                        }
                    }

                    // Called only on the first request. Later reloads come from the delete and
                    // restore handlers or from the redirect after an upload.
                    LoadVersionList();
                }
            }
        }

        /// <summary>
        /// A failure shows the localized message followed by the service's reason. A success is
        /// silent, and the callers reload the list afterwards.
        /// </summary>
        public void DeleteVersion(string p)
        {
            user.Result r = NSClient.Storage_DeleteFile(p);
            if (r.Success == false)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_DeleteVersion_Failed_to_delete") + r.Reason;
            }
        }

        /// <summary>
        /// Starts with a divisor of 1024^3 and divides it by 1024 per suffix, using the first one
        /// the size reaches. For example, 1536 bytes skips GB and MB, then gives 1536/1024 = 1.5 as
        /// "1.5 KB". Zero bytes never reaches even the divisor 1, so it returns an empty string.
        /// </summary>
        public string FormatBytes(long bytes)
        {
            string[] Suffix = { "GB", "MB", "KB", "Bytes" };
            long i;
            long divisor = (long)(Math.Pow(1024, Suffix.Length - 1));

            for (i = 0; i < Suffix.Length; i++, divisor /= 1024)
            {
                if (bytes < divisor) continue;
                return string.Format("{0:##.##} {1}", decimal.Divide(bytes, divisor), Suffix[i]);
            }
            return "";
        }



        protected void LoadVersionList()
        {
            // The storage client gets the same path as an alternate-path value before the version
            // list call.
            NSClient.x_glad_altpath = FullPath.Text;

            user.EnumFileVersionResult r = NSClient.Storage_GetVersionList(FullPath.Text);

            if (r == null)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_LoadVersionList_Failed_to_load_information");
                return;
            }
            if (r.Success == false)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_LoadVersionList_Failed_to_load") + r.Reason;
                return;
            }

            CanWrite = r.CanWrite;

            // For "/r/docs/a.txt" the prefix is "/r/docs/". A path with no slash gives an index of
            // -1 and an empty prefix.
            int index = FullPath.Text.LastIndexOf('/');
            string prefix = FullPath.Text.Substring(0, index + 1);

            Dictionary<string, string> cacheNames = new Dictionary<string, string>();

            int cnum = 0;

            // The comparer orders keys in descending order and never reports two keys as equal.
            // Versions with the same tick count can both be added, and the newest comes first.
            SortedList<long, user.FileVersionNode> cvList = new SortedList<long, user.FileVersionNode>(new DuplicateKeyComparerEx<long>());

            foreach (user.FileVersionNode cv in r.VersionList)
            {
                string t = cv.LastModified;
                DateTime a = DateTime.Now;
                // When parsing fails, TryParse sets a to DateTime.MinValue, not to the
                // DateTime.Now set just above it.
                DateTime.TryParse(t, out a);
                DateTime cDateTimeLocal = DateTime.Now;


                Boolean converted = false;
                int vsign = 1;
                int vhourOffset = 0;
                int vminuteOffset = 0;

                if (ViewState["utcSign"] != null && ViewState["utcHourOffset"] != null && ViewState["utcMinuteOffset"] != null)
                {
                    //calculate the correct date
                    try
                    {
                        // With "UTC+05:30" stored as sign -1, the offsets become -5 hours and -30
                        // minutes, so the time is read as being at -05:30. Its UtcDateTime is then
                        // a + 5h30m. Both parts carry the same sign, as DateTimeOffset requires.
                        // An offset outside its range throws, leaves converted false and keeps the
                        // unshifted time.
                        vsign = Convert.ToInt16(ViewState["utcSign"]);
                        vhourOffset = Convert.ToInt16(ViewState["utcHourOffset"]) * vsign;
                        vminuteOffset = Convert.ToInt16(ViewState["utcMinuteOffset"]) * vsign;

                        DateTimeOffset cdateOffsett = new DateTimeOffset(a.Ticks, new TimeSpan(vhourOffset, vminuteOffset, 0));
                        a = cdateOffsett.UtcDateTime;

                        cv.OrigLastWriteTime = a.ToString("G");
                        converted = true;
                    }
                    catch (Exception exc1)
                    {
                        converted = false;
                        System.Diagnostics.Trace.WriteLine(exc1.ToString());
                    }
                }
                else
                {
                    // Without a time-zone policy, the parsed time is shown in the server's local
                    // time zone.
                    a = a.ToLocalTime();

                    cv.OrigLastWriteTime = a.ToLocalTime().ToString("G");
                }


                TimeSpan diff = cDateTimeLocal - a;
                // A time in the future is clamped to 10 ticks, so it is shown as "less than 1
                // minute ago" and never as a negative amount.
                if (cDateTimeLocal.Ticks < a.Ticks)
                    diff = new TimeSpan(10);

                // The first node in the service's order is marked as the latest. Context numbers
                // the versions downward, so with 3 versions they get "3", "2", "1" in the order
                // received.
                if (cnum == 0)
                {
                    cv.ETag = "1";//mark it as the latest one
                }
                cv.Context = (r.VersionList.Count - cnum).ToString();
                cnum++;



                // Past 29 days only the day count is shown. Below that the largest nonzero unit
                // wins: a difference of 2h15m gives "2" followed directly by the localized hours
                // text.
                if (diff.Days > 29 || diff.Minutes < 0)
                {
                    if (diff.Days > 0)
                    {
                        cv.LastModified = diff.Days + (string)GetLocalResourceObject("FileVersion_LoadVersionList__days_ago");
                    }
                    else
                    {
                        cv.LastModified = (string)GetLocalResourceObject("FileVersion_LoadVersionList_less_than_1_minute_ago");
                    }
                }
                else
                {
                    if (diff.Days > 0)
                        cv.LastModified = diff.Days + (string)GetLocalResourceObject("FileVersion_LoadVersionList__days_ago");
                    else if (diff.Hours > 0)
                        cv.LastModified = diff.Hours + (string)GetLocalResourceObject("FileVersion_LoadVersionList__hours_ago");
                    else if (diff.Minutes > 0)
                        cv.LastModified = diff.Minutes + (string)GetLocalResourceObject("FileVersion_LoadVersionList__minutes_ago");
                    else
                        cv.LastModified = (string)GetLocalResourceObject("FileVersion_LoadVersionList_less_than_1_minute_ago");
                }

                try
                {
                    // The raw version time is kept in OrigLastVerWriteTime and its ticks become
                    // the sort key. The field is then overwritten with relative text using the
                    // same rules as LastModified. If parsing fails, all of this is skipped.
                    DateTime cdt = DateTime.Parse(cv.VersionModifyTime);

                    if (converted == true)
                    {
                        // The same policy offset used for LastModified is applied to the version
                        // time so both columns agree.
                        cdt = new DateTimeOffset(cdt.Ticks, new TimeSpan(vhourOffset, vminuteOffset, 0)).UtcDateTime;
                      
                        cv.OrigLastVerWriteTime = (new DateTimeOffset(cdt.Ticks, new TimeSpan(vhourOffset, vminuteOffset, 0))).ToString("G");
                    }
                    else
                    {
                        cv.OrigLastVerWriteTime = cdt.ToLocalTime().ToString("G");
                    }

                    cv.Version = cdt.Ticks;

                    diff = cDateTimeLocal - cdt;
                    if (cDateTimeLocal.Ticks < cdt.Ticks)
                        diff = new TimeSpan(10);

                    if (diff.Days > 29 || diff.Minutes < 0)
                    {
                        if (diff.Days > 0)
                        {
                            cv.VersionModifyTime = diff.Days + (string)GetLocalResourceObject("FileVersion_LoadVersionList__days_ago");
                        }
                        else
                        {
                            cv.VersionModifyTime = (string)GetLocalResourceObject("FileVersion_LoadVersionList_less_than_1_minute_ago");
                        }
                    }
                    else
                    {

                        if (diff.Days > 0)
                            cv.VersionModifyTime = diff.Days + (string)GetLocalResourceObject("FileVersion_LoadVersionList__days_ago");
                        else if (diff.Hours > 0)
                            cv.VersionModifyTime = diff.Hours + (string)GetLocalResourceObject("FileVersion_LoadVersionList__hours_ago");
                        else if (diff.Minutes > 0)
                            cv.VersionModifyTime = diff.Minutes + (string)GetLocalResourceObject("FileVersion_LoadVersionList__minutes_ago");
                        else
                            cv.VersionModifyTime = (string)GetLocalResourceObject("FileVersion_LoadVersionList_less_than_1_minute_ago");
                    }

                }
                catch (Exception)
                {
                }

                // 'm' and 'a' both count as a modification. A delete also shows a size of 0, and
                // any other operation leaves EDTTag as it came from the service.
                if (cv.LastOp == 'm' || cv.LastOp == 'a')
                {
                    cv.EDTTag = "Modify";
                }
                else if (cv.LastOp == 'd')
                {
                    cv.EDTTag = "Delete";
                    cv.Size = 0;
                }

                // '#' would start a URL fragment, so it is carried as '|'. DeleteVer_Click and
                // RestoreVer_Click turn '|' back into '#'.
                cv.Key = prefix + cv.OrigKey;
                cv.Key = cv.Key.Replace('#', '|');

                if (string.IsNullOrEmpty(cv.UpdateUid) == false)
                {
                    // Names are cached for this one load, so each distinct user id costs at most
                    // one successful GetDisplayName call. A failed lookup leaves the name empty
                    // and is not cached, so it is retried for the next node.
                    if (cacheNames.ContainsKey(cv.UpdateUid) == true)
                    {
                        cv.UpdateDisplayName = cacheNames[cv.UpdateUid];
                    }
                    else
                    {
                        user.Result gressult = NSClient.GetDisplayName(cv.UpdateUid);

                        if (gressult != null && gressult.Success == true)
                        {
                            cv.UpdateDisplayName = gressult.Context;
                            cacheNames[cv.UpdateUid] = gressult.Context;
                        }
                        else
                        {
                            cv.UpdateDisplayName = "";
                        }
                    }
                }

                try
                {
                    
                    // A tick count of zero means no delete is recorded. Otherwise the note names
                    // the deleting user, from the same cache when possible, and falls back to the
                    // date alone when the name lookup fails.
                    if (cv.LastDeleteTick != 0)
                    {
                        DateTime dtDeleteDate = new DateTime(cv.LastDeleteTick);
                        string sdisplayDtTm = dtDeleteDate.ToShortDateString() + " " + dtDeleteDate.ToShortTimeString();
                        if (cacheNames.ContainsKey(cv.LastDeleteUserId) == true)
                        {
                            cv.VersionNote = "Last deleted by:" + cacheNames[cv.LastDeleteUserId] + "," + sdisplayDtTm;
                        }
                        else
                        {
                            user.Result getResult = NSClient.GetDisplayName(cv.LastDeleteUserId);
                            if (getResult != null && getResult.Success == true)
                            {
                                cv.VersionNote = "Last deleted by:" + getResult.Context + "," + sdisplayDtTm;
                                cacheNames[cv.LastDeleteUserId] = getResult.Context;
                            }
                            else
                            {
                                cv.VersionNote = "Last deleted:" + sdisplayDtTm;
                            }
                        }
                    }
                    
                }
                catch (Exception)
                {

                }

                // The note is never left null for binding. A failure in the block above leaves it
                // at whatever the service sent, or at an empty string.
                if (cv.VersionNote == null)
                    cv.VersionNote = "";

                cvList.Add(cv.Version, cv);
            }


            // Values are enumerated in the comparer's order, so the repeater lists versions from
            // the largest version tick count down.
            VersionRepeat.DataSource = cvList.Values;
            VersionRepeat.DataBind();
            return;
        }


        protected void AddNewVersion_Click(object sender, EventArgs e)
        {

            // The same upload stream is read in chunks below. Its length, cast to int, is the
            // number of bytes still to send.
            Stream s = FileUpload1.FileContent;

            int c = (int)FileUpload1.FileContent.Length;
            int r = 0;

            if (c == 0)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_AddNewVersion_Click_Failed_to_upload__empty_file");
                return;
            }


            // The file goes to a local storage endpoint as a PUT. The caller's token cookie is
            // forwarded, and the URL-encoded path is sent in the x-glad-altpath header.
            WebRequest req = WebRequest.Create("http://localhost/storage/proxiedupload.up");
            req.Headers["Cookie"] = "y-glad-token=" + Request.Cookies["y-glad-token"].Value + ";";
            req.Headers["x-glad-altpath"] = System.Web.HttpUtility.UrlEncode(FullPath.Text);
            req.Method = "PUT";

            int originalTimeOut = req.Timeout;
            req.Timeout = 86400000;//one day            


            Stream requestStream = req.GetRequestStream();

            WebResponse fakeResponse = null;

            try
            {
                while (c != 0)
                {
                    int toRead = c;
                    int transfered = 0;//partial transfer context

                    // The file is sent in pieces of at most 16384 bytes. A 40000-byte file goes as
                    // 16384, 16384 and 7232.
                    if (toRead > 16384)
                        toRead = 16384;//16 k        

                    byte[] buffer = new byte[toRead];

                    try
                    {
                        // Stream.Read may return fewer bytes than asked, so this loop fills the
                        // buffer completely. A read of 0 means the stream ended before its
                        // reported length.
                        while (transfered != toRead)
                        {
                            int gread = s.Read(buffer, transfered, toRead - transfered);
                            if (gread == 0)
                            {
                                ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_AddNewVersion_Click_Failed_to_upload__failed_to_read_the_file");
                                return;
                            }

                            transfered += gread;
                        }
                    }
                    catch (Exception exc)
                    {
                        ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_AddNewVersion_Click_Failed_to_upload") + exc.Message;
                        return;
                    }

                    r += toRead;
                    c -= toRead;

                    requestStream.Write(buffer, 0, toRead);
                    requestStream.Flush();
                }

                // The request stream is closed and set to null only after every byte is written.
                // The finally block uses the null to tell a finished request from one left open by
                // an early return.
                requestStream.Close();
                requestStream = null;


                fakeResponse = req.GetResponse();
                HttpWebResponse webResp = (HttpWebResponse)fakeResponse;
                // Released at once, or its connection to the local proxy stays taken and later calls wait.
                fakeResponse.Close();

                // Only 200 and 201 count as success. Any other status is shown after the localized
                // failure text, and error statuses that make GetResponse throw are reported by the
                // catch below.
                if (webResp.StatusCode == HttpStatusCode.OK || webResp.StatusCode == HttpStatusCode.Created)
                {
                }
                else
                {
                    ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_AddNewVersion_Click_Failed_to_upload") + webResp.StatusCode.ToString();
                    return;
                }
            }
            catch (Exception exc)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("FileVersion_AddNewVersion_Click_Failed_to_upload") + exc.Message;
                return;

            }
            finally
            {
                // A request left open by an early return is cancelled, which frees its connection
                // to the local proxy and sends nothing.
                if (requestStream != null)
                    req.Abort();
            }

            // The redirect makes the browser issue a fresh GET, so Page_Load runs as a first load
            // and rebuilds the list with the new version. It sits outside the try block, so it is
            // reached only after a successful upload.
            Response.Redirect("FileVersion.aspx?f=" + FullPath.Text.Replace('+', ':').Replace('#', '|').Replace('&', '*').Replace('%', '^'));

            return;
        }

        /// <summary>
        /// Only the '|' and ':' substitutions are reversed on VersionUrl before deleting. The list
        /// is reloaded whether or not anything was deleted.
        /// </summary>
        protected void DeleteVer_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(VersionUrl.Value))
            {
                VersionUrl.Value = VersionUrl.Value.Replace('|', '#').Replace(':', '+');
                DeleteVersion(VersionUrl.Value);
            }
            LoadVersionList();
        }

        /// <summary>
        /// Uses the same path decoding as DeleteVer_Click. A failure is shown with the LocFaiToRes
        /// text as its prefix, and the list is reloaded in every case.
        /// </summary>
        protected void RestoreVer_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(VersionUrl.Value))
            {
                VersionUrl.Value = VersionUrl.Value.Replace('|', '#').Replace(':', '+');
                user.Result r = NSClient.Storage_RestoreFile(VersionUrl.Value);
                if (r.Success == false)
                {
                    ErrorMsg.Text = LocFaiToRes.Text + ": " + r.Reason;
                }
            }
            LoadVersionList();
        }
    }

    /// <summary>
    /// Compares in reverse order and never returns 0, so a SortedList using it sorts descending and
    /// accepts repeated keys. Lookups by key cannot find an entry, because no comparison ever
    /// reports a match.
    /// </summary>
    public class DuplicateKeyComparerEx<TKey> : IComparer<TKey> where TKey : IComparable
    {
        #region IComparer<TKey> Members

        public int Compare(TKey x, TKey y)
        {
            // With x = 5 and y = 9, 9.CompareTo(5) is positive, so 5 sorts after 9. Equal keys
            // return 1, so the new key is placed after the existing one.
            int result = y.CompareTo(x);

            if (result == 0)
                return 1;   // KISS: Handle equality as beeing greater
            else
                return result;
        }
        #endregion
    }

    /// <summary>
    /// A plain holder pairing a URL string with a DateTime, with no behavior of its own.
    /// </summary>
    internal class ChunkEntry
    {
        public string m_Url;
        public DateTime m_LastChukTime;
    }
}
