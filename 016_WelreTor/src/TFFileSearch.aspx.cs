/*
 * Runs a file search page. On first load it checks the session, may restore login state from
 * cookies, and runs a search right away when the query string carries an "f" term. A search sets a
 * filter string on the shared storage client and lists one fixed path twice: first with a
 * "^names^25" filter, then with a "^tag^25" filter. Both result sets are joined, with no duplicate
 * removal. Each node is passed through PrepareFileNode, which fills its display fields, before the
 * list is bound to the repeater.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using user;
using VelteZo;

namespace WelreTor
{
    /// <summary>
    /// Relies on inherited members IsValidSession, Logout, UserNSClient, InitFromCookie and
    /// GetShortString.
    /// </summary>
    public class TFFileSearch : WebAppBasePage
    {
        protected Panel Panel1;
        protected TextBox SearchText;
        protected LinkButton SearchFiles;
        protected Repeater SResultRepeater;

        /// <summary>
        /// Sequence used by PrepareFileNode to assign NodeId. ASP.NET creates a new page instance
        /// for each request, so ids restart at 0 on each search. The names pass and the tag pass
        /// share this counter, so ids stay distinct within one bound list.
        /// </summary>
        public int mNodeId = 0;

        protected void Page_Load(object sender, EventArgs e)
        {
            // An invalid session ends the request here, before any cookie or query handling.
            if (!IsValidSession)
            {
                Logout();
                return;
            }

            // On postback the search comes from the SearchFiles click event, so the first-load
            // setup is skipped.
            if (this.Page.IsPostBack)
                return;

            // Runs only when the y-glad-state cookie is missing or empty. It then needs a
            // non-empty y-glad-token cookie and a non-empty "lu" query value before calling
            // InitFromCookie. Any exception in this block is discarded, so the page still renders.
            try
            {
                //Cookies
                if (Request.Cookies["y-glad-state"] == null || String.IsNullOrEmpty(Request.Cookies["y-glad-state"].Value))
                {
                    string glad_token = Request.Cookies["y-glad-token"].Value;

                    if (!String.IsNullOrEmpty(glad_token))
                    {
                        string lu = Request.QueryString["lu"];

                        if (!String.IsNullOrEmpty(lu))
                        {
                            this.InitFromCookie(glad_token);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            SearchFiles.Focus();

            // A non-empty "f" value fills the box and calls the click handler directly; the
            // handler never reads its sender or event arguments, so null is passed for both.
            string search = Request.QueryString["f"];
            if (!String.IsNullOrEmpty(search))
            {
                SearchText.Text = search;
                SearchFiles_Click(null, null);
            }
        }

        /// <summary>
        /// Walks down from the largest unit and formats with the first unit whose size is at most
        /// the byte count. For example, 1536 fails the GB and MB checks, then gives 1536/1024 =
        /// "1.5 KB". In the last step r is 1, so any value of 1 or more returns a result.
        /// </summary>
        public string FormatBytes(long bytes)
        {
            int maxIndex = 3;

            string[] Prefix = new string[] { "GB", "MB", "KB", "Bytes" };

            // maxIndex 3 makes r start at 1024^3, which matches "GB" as the first prefix; the
            // array and this index must change together.
            double maxV = Math.Pow(1024, maxIndex);

            long r = (long)maxV;

            foreach (string p in Prefix)
            {
                if (bytes >= r)
                    return string.Format("{0:##.##} {1}", decimal.Divide(bytes, r), p);

                r = r / 1024;
            }

            // Reached only for 0 or negative sizes, so such nodes get an empty size tag.
            return "";
        }

        protected void SearchFiles_Click(Object sender, EventArgs e)
        {
            // An empty box leaves the repeater with whatever it last bound.
            if (String.IsNullOrEmpty(SearchText.Text))
                return;

            // The filter is a property on the client, not a call argument, so each Storage_Dir
            // call uses whatever filter was set just before it.
            WcfClientLibStorage ns = this.UserNSClient;

            // The search text is URL-encoded before being joined with the "^" separated parts.
            ns.x_glad_filter = Server.UrlEncode(SearchText.Text) + "^names^25";

            List<FileNode> result = new List<FileNode>();

            // A null or unsuccessful result, or null Contents, adds nothing; there is no error
            // shown to the user.
            DirResult dirRet = ns.Storage_Dir("/4A1ADDAD-93CF-4F43-A7F3-D1036A522665", null, 0, false);

            if (dirRet != null && dirRet.Success == true)
            {
                if (dirRet.Contents != null)
                {
                    foreach (FileNode fn in dirRet.Contents)
                    {
                        PrepareFileNode(fn);
                        result.Add(fn);
                    }
                }
            }

            // Overwrites the names filter. A node matched by both passes appears twice in the
            // list.
            ns.x_glad_filter = Server.UrlEncode(SearchText.Text) + "^tag^25";

            dirRet = ns.Storage_Dir("/4A1ADDAD-93CF-4F43-A7F3-D1036A522665", null, 0, false);

            if (dirRet != null && dirRet.Success == true && dirRet.Contents != null)
            {
                foreach (FileNode n in dirRet.Contents)
                {
                    PrepareFileNode(n);
                    result.Add(n);
                }
            }

            // An empty list still binds, which clears earlier results.
            SResultRepeater.DataSource = result;
            SResultRepeater.DataBind();
        }

        /// <summary>
        /// Mutates the node in place and advances mNodeId once per call.
        /// </summary>
        protected void PrepareFileNode(FileNode fn)
        {
            fn.NodeId = (mNodeId++).ToString();

            // Uses the LastModified string as received, because it is rewritten only at the end of
            // this method. Nodes with an AliasLocation show just that location and the last
            // updater.
            if (String.IsNullOrEmpty(fn.AliasLocation))
                fn.DescTitle = fn.Key + "\n" + fn.LastModified + "\n" + fn.Size + "\n" + fn.LastUpdateUserName;
            else
                fn.DescTitle = fn.AliasLocation + "\n" + fn.LastUpdateUserName;

            fn.DisplayName = GetShortString(fn.Key, 80);

            // The file class comes from the key and is compared case-insensitively; only "filepic"
            // nodes get a thumbnail URL, and all others get the placeholder image.
            if (String.Compare("filepic", SuffixMap.GetFileClass(fn.Key), true) == 0)
            {
                fn.PreviewImgUrl = GetThumbImg(fn);
            }
            else
            {
                fn.PreviewImgUrl = "/portal/images/s.gif";
            }

            fn.TypeImgUrl = GetTypeImageUrl(fn);

            // A zero size yields an empty tag (see FormatBytes).
            fn.EDTTag = FormatBytes(fn.Size);

            string lastModifiedOld = fn.LastModified;
            // TryParse always writes its out value, so a string that fails to parse leaves
            // DateTime.MinValue rather than this Now value.
            DateTime lastModified = DateTime.Now;

            DateTime.TryParse(lastModifiedOld, out lastModified);

            int sign = 1;
            int offsetHoursAppliedToSign = 0;
            int offsetMinutesAppliedToSign = 0;

            // Needs all three ViewState entries. The sign multiplies only the hour value; minutes
            // are used as stored. Example: sign 1, hours 2, minutes 0 means a parsed 10:00 is read
            // as +02:00 and becomes 08:00 UTC.
            if (ViewState["utcSign"] != null && ViewState["utcHourOffset"] != null && ViewState["utcMinuteOffset"] != null)
            {
                try
                {
                    sign = Convert.ToInt16(ViewState["utcSign"]);
                    offsetHoursAppliedToSign = Convert.ToInt16(ViewState["utcHourOffset"]) * sign;
                    offsetMinutesAppliedToSign = Convert.ToInt16(ViewState["utcMinuteOffset"]);

                    lastModified = new DateTimeOffset(lastModified.Ticks, new TimeSpan(offsetHoursAppliedToSign, offsetMinutesAppliedToSign, 0)).UtcDateTime;

                }
                catch (Exception eee)
                {
                    // If a conversion fails, the parsed time is kept unchanged and the error is
                    // only traced.
                    System.Diagnostics.Trace.WriteLine(eee.ToString());
                }

            }
            else
            {
                // A parsed value without an offset has Unspecified kind, which ToLocalTime treats
                // as UTC and shifts into the server's time zone.
                lastModified = lastModified.ToLocalTime();
            }

            // Stored with the current culture's default format, replacing the raw string.
            fn.LastModified = lastModified.ToString();
        }
        /// <summary>
        /// Returns a glyph character or HTML entity for the repeater, not an image address. Folders
        /// are matched by Attribute first, then by the keys "Users" and "g_trashbin", then fall
        /// back to "#". Files are matched by extension.
        /// </summary>
        protected string GetTypeImageUrl(FileNode fn)
        {
            if (fn.IsFolder)
            {
                if (fn.Attribute == NodeAttribute.GoogleSpecialFolder)
                {
                    return "+";
                }
                else if (fn.Attribute == NodeAttribute.GoogleSpecialFolderMap)
                {
                    return "`";
                }
                else if (fn.Attribute == NodeAttribute.GoogleSpecialFolderPhotos)
                {
                    return "_";
                }
                else if (fn.Attribute == NodeAttribute.GoogleSpecialFolderVideos)
                {
                    return "_";
                }
                else if (fn.Attribute == NodeAttribute.GoogleSpecialFolderDocument)
                {
                    return "-";
                }
                else if (fn.Attribute == NodeAttribute.DropBoxSpecialFolder)
                {
                    return "f";
                }
                else if (fn.Attribute == NodeAttribute.RackspaceSpecialFolder)
                {
                    return "a";
                }
                else if (fn.Attribute == NodeAttribute.OneDriveFolderSpecial)
                {
                    return "0";
                }
                else if (fn.Attribute == NodeAttribute.OneDriveFolderDocumentsSpecial)
                {
                    return "[";
                }
                else if (fn.Attribute == NodeAttribute.OneDriveFolderMusicSpecial)
                {
                    return "|";
                }
                else if (fn.Attribute == NodeAttribute.OneDriveFolderPhotosSpecial)
                {
                    return "$";
                }
                else if (fn.Attribute == NodeAttribute.OneDriveFolderVideosSpecial)
                {
                    return "}";
                }
                else if (fn.Attribute == NodeAttribute.PerfectCloudSpecialRoot)
                {
                    return "{";
                }
                else if (fn.Attribute == NodeAttribute.Office365SpecialFolder)
                {
                    return "~";
                }
                else if (fn.Attribute == NodeAttribute.Office365SpecialFolderMail)
                {
                    return "]";
                }
                else if (fn.Attribute == NodeAttribute.Office365SpecialFolderPhoto)
                {
                    return ";";
                }
                else if (fn.Attribute == NodeAttribute.Office365SpecialFolderVideo)
                {
                    return "&#x13A;";
                }
                else if (fn.Attribute == NodeAttribute.Office365SpecialFolderContacts)
                {
                    return "&#x139;";
                }
                else if (fn.Key == "Users")
                    return "^";
                else if (fn.Key == "g_trashbin")
                {
                    return "n";
                }
                else
                    return "#";
            }
            else
            {
                string ext = "";

                if (!String.IsNullOrEmpty(fn.Key))
                {
                    // GetExtension keeps the dot, which is removed here. "a.pdf" gives "pdf", and
                    // a key without an extension gives "". Case is kept, so "A.PDF" gives "PDF".
                    ext = Path.GetExtension(fn.Key).Replace(".", "");
                }

                return GetVectorIconCode(ext);
            }
        }

        /// <summary>
        /// Uses exact, case-sensitive matching on the extension without its dot. Anything unlisted,
        /// including "", returns the initial code.
        /// </summary>
        private string GetVectorIconCode(string fileExt)
        {
            string code = "&#x133;";

            switch (fileExt)
            {
                case "config":
                case "ini":
                case "asax":
                case "ds_store":
                    code = "&#x124";
                    break;
                case "fla":
                case "swf":
                case "aep":
                case "aepx":
                case "prproj":
                case "ppj":
                case "psq":
                    code = "&#x120;";
                    break;
                case "ai":
                    code = "&#x128;";
                    break;
                case "idd":
                    code = "&#x12A;";
                    break;
                case "java":
                case "cs":
                case "js":
                case "cpp":
                    code = "&#x122";
                    break;
                case "qb":
                    code = "&#x131;";
                    break;
                case "eml":
                case "msg":
                case "pst":
                    code = "&#x126";
                    break;
                case "dwg":
                case "dxf":
                case "3ds":
                case "prj":
                case "skp":
                case "lwo":
                    code = "&#x121;";
                    break;
                case "dll":
                case "exe":
                case "msi":
                case "cab":
                    code = "&#x134;";
                    break;
                case "doc":
                case "docx":
                case "rtf":
                    code = "&#x135;";
                    break;
                case "txt":
                case "log":
                case "info":
                case "odt":
                    code = "&#x132;";
                    break;
                case "htm":
                case "html":
                case "aspx":
                case "php":
                case "jsp":
                case "xml":
                case "xhtml":
                case "xst":
                    code = "&#x12C;";
                    break;
                case "png":
                case "gif":
                case "tif":
                case "tiff":
                case "jpg":
                case "jpeg":
                case "tgm":
                case "raw":
                    code = "&#x129;";
                    break;
                case "avi":
                case "mpg":
                case "wmv":
                case "mp4":
                case "mov":
                case "3gp":
                case "vob":
                    code = "&#x12D;";
                    break;
                case "wav":
                case "mp3":
                case "aac":
                case "wma":
                case "w4a":
                case "aiff":
                case "mpa":
                    code = "&#x138";
                    break;
                case "pdf":
                    code = "&#x12E;";
                    break;
                case "ppt":
                case "pptx":
                case "pub":
                case "pubx":
                    code = "&#x130;";
                    break;
                case "xls":
                case "xlt":
                case "xlsx":
                case "csv":
                    code = "&#x127;";
                    break;
                case "zip":
                case "rar":
                case "iso":
                case "tar":
                case "7z":
                case "s7z":
                    code = "&#x123;";
                    break;
                case "db":
                case "mdb":
                case "sql":
                case "bak":
                    code = "&#x125;";
                    break;
            }

            return code;
        }

        /// <summary>
        /// Builds the preview address from AliasLocation when set, otherwise from Key. The chosen
        /// picture, view or video route depends on the file class, and the node's ETag is passed as
        /// "ld".
        /// </summary>
        protected string GetThumbImg(FileNode fn)
        {
            int w = 560;

            string fileClass = SuffixMap.GetFileClass(fn.Key);

            int h = (198 * w) / 240;

            int hc = (324 * w) / 246;

            string name = fn.Key;

            if (!String.IsNullOrEmpty(fn.AliasLocation))
                name = fn.AliasLocation;

            // Strips up to two leading slashes, so "//a/b.jpg" becomes "a/b.jpg".
            if (name.StartsWith("/"))
                name = name.Substring(1);

            if (name.StartsWith("/"))
                name = name.Substring(1);


            // Every URL built below uses these 32 by 32 values.
            w = 32;
            h = 32;
            hc = 32;

            if (String.Compare("filepic", fileClass, true) == 0)
            {
                // In the path, "&" and "'" are percent-encoded, and "+" and "#" are swapped for
                // ":" and "|".
                return "/storage/thumb.dn?f=" + name.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&w=" + w + "&h=" + h + "&m=1&ld=" + fn.ETag;
            }
            else
            {
                // url targets the video route, and c targets the view route using the hc height.
                string url = "/storage/videodownload.dn?f=" + name.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&vv=1";
                string c = "/storage/view.dn?f=" + name.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&w=" + w + "&h=" + hc + "&m=1&ld=" + fn.ETag;


                // Document-like classes get the view URL, "filemovie" gets the video URL, and any
                // other class gets "".
                if (string.Compare("filedoc", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filexls", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filetext", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filepdf", fileClass, true) == 0)
                    return c;
                else if (string.Compare("fileppt", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filehtm", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filecsv", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filemail", fileClass, true) == 0)
                    return c;
                else if (string.Compare("filemovie", fileClass, true) == 0)
                    return url;
                else
                    return "";
            }
        }

    }
}
