/*
 * Renders the detail view for one stored file: a picture thumbnail or document preview, an audio
 * or video source, lock state, description and comments, recent changes, tags with applied
 * policies, and the share list. On first load Page_Load reads the query string into controls and
 * ViewState. On postback it rebuilds the preview from those saved values instead.
 * SessionDisplayMode picks which panels load: mode 1 loads file info, meta, tags and shares, and
 * mode 0 loads file info and change history. Button handlers call the NSClient storage client and
 * reload their section. HandleRelink links a zero-size file to a matching set of uploaded chunk
 * folders through a local PUT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using System.Drawing;
using System.Drawing.Imaging;

namespace WelreTor
{
    public partial class File : WebAppBasePage
    {
        /// <summary>
        /// Image folder roots for each UI theme. GetImageStringByCookieValue maps the "mytheme"
        /// cookie value to one of these, and IMAGESTR holds the result for the markup.
        /// </summary>
        public const string IMAGE_BLUE = "/webui/image-blue/";
        public const string IMAGE_GRAY = "/webui/image-gray/";
        public const string IMAGE_CLASSIC = "/webui/image-classic/";

        public const string IMAGE_GREEN = "/webui/image-lime/";
        public const string IMAGE_SKY = "/webui/image-skyblue/";
        public const string IMAGE_ORANGE = "/webui/image-orange/";
        public const string IMAGE_RED = "/webui/image-red/";

        public const string IMAGE_MAUVE = "/webui/image-mauve/";
        public const string IMAGE_STEEL = "/webui/image-steel/";
        public const string IMAGE_OLIVE = "/webui/image-olive/";
        public const string IMAGE_PINK = "/webui/image-pink/";
        public const string IMAGE_TEAL = "/webui/image-teal/";
    
        /// <summary>
        /// Width in pixels that the preview URLs use. It lives in ViewState, so the value set on
        /// first load from the "ww" query value (minus 20) carries into postbacks. Until it is set
        /// it reads 256, which gives a thumbnail width of 236.
        /// </summary>
        public int WindowWidth
        {
            get
            {
                if (ViewState["WindowWidth"] == null)
                {
                    return 256;
                }
                return (int)ViewState["WindowWidth"];
            }
            set
            {
                ViewState["WindowWidth"] =value;
            }
        }

        /// <summary>
        /// Number of change entries asked for from Storage_GetFileChanges. It starts at 5 and
        /// MoreResults_Click adds 5 each time. It is kept in ViewState so the larger count survives
        /// the postback.
        /// </summary>
        public int ChangesCount
        {
            get
            {
                if (ViewState["ChangesCount"] == null)
                {
                    return 5;
                }
                return (int)ViewState["ChangesCount"];
            }
            set
            {
                ViewState["ChangesCount"] = value;
            }
        }

        /// <summary>
        /// Kept in ViewState under the key "m_CanWrite". In the code here it becomes true only when
        /// the first-load query value "cw" is exactly "1".
        /// </summary>
        public bool CanWrite
        {
            get
            {
                if (ViewState["m_CanWrite"] == null)
                {
                    return false;
                }
                return System.Convert.ToBoolean(ViewState["m_CanWrite"]);
            }
            set
            {
                ViewState["m_CanWrite"] = value;
            }
        }


        /// <summary>
        /// Version tag passed as "et" to the document preview URL, URL-encoded. On first load it is
        /// assigned from the "et" query value. When that value is absent, null is stored, and the
        /// getter then returns "0".
        /// </summary>
        public string ETag
        {
            get
            {
                if (ViewState["ETag"] == null)
                {
                    return "0";
                }
                return (string)ViewState["ETag"];
            }
            set
            {
                ViewState["ETag"] = value;
            }
        }
                        

        /// <summary>
        /// These per-request fields are not stored in ViewState, so every request starts from these
        /// defaults. Page_Load then rebuilds them from ViewState, the query string or service
        /// calls.
        /// </summary>
        public bool m_Manage = false;
        public bool m_ShowDownload = true;
        public bool m_Preview = false;
        /// <summary>
        /// Set when the path contains a fixed GUID string. It turns off download and preview, and
        /// on first load it also hides the path label.
        /// </summary>
        public bool Impersonated = false;
        public bool m_ShowPolicy = false;
        public bool m_ReadOnly = false;
        public bool m_IsVideo = false;
        public bool m_IsAudio = false;
        /// <summary>
        /// Audio format name. Only the mp3, wav and ogg branches at the end of Page_Load overwrite
        /// it.
        /// </summary>
        public string m_Format = "mpeg";        
        public bool m_NoRecent = false;
        public bool m_AllowPersonTag = false;
        public bool m_dontShowComments = false;
        public bool m_CanWrite = false;
        /// <summary>
        /// Category string from SuffixMap. It chooses the preview branch and the FileClassIcon
        /// entity at the end of Page_Load.
        /// </summary>
        public string FileClass = "fileunknown";
        public string FileImg = "s.gif";        
        public string IconWidth = "48";
        /// <summary>
        /// HTML character entity for the file type icon. Page_Load always replaces it at the end,
        /// based on FileClass.
        /// </summary>
        public string FileClassIcon = "&#x132;";
        public string FileClassStyle = "";
        public string HeaderColor = "#DFE8F6";
        public string VideoFile = "";
        public bool IsText = false;

        /// <summary>
        /// Theme image root. It starts as the classic folder and Page_Load replaces it from the
        /// theme cookie.
        /// </summary>
        public string IMAGESTR = IMAGE_CLASSIC;
        /// <summary>
        /// Both start true. LoadFileInfo lowers them from the folder info result, and LoadShare
        /// hides the share panel when m_CanShare is false.
        /// </summary>
        public bool m_CanRead = true;
        public bool m_CanShare = true;
        
        
        /// <summary>
        /// Runs in this order: theme, session check, policy flags, then either the postback restore
        /// or the first-load query parsing. After that it sets the preview-app flag, the read-only
        /// ticket check, media source detection and the type icon. An invalid session returns
        /// before any of that work.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // When the master page is a WebAppPanel, its style is cleared. Any other master, or
            // none, is left alone.
            WebAppPanel TheMaster = Master as WebAppPanel;
            
            if (TheMaster != null)
            {
                TheMaster.style = "";
            }

            // The theme lookup sits in its own try, so a failure here only leaves the defaults,
            // and the page keeps loading. A "gray" cookie also changes the header colour. A
            // missing cookie makes GetImageStringByCookieValue return the classic folder.
            try
            {
                HttpCookie Cookie99 = Request.Cookies["mytheme"];
                if (Cookie99 != null)
                {
                    if (Cookie99.Value == "gray")
                        HeaderColor = "#ebebeb";
                }

                IMAGESTR = GetImageStringByCookieValue(Cookie99);

            }
            catch (Exception)
            {
                 
            }


            // Logout is followed by an immediate return, so nothing below runs for an invalid
            // session.
            if (IsValidSession == false)
            {
                Logout();
                return;
            }
            
            


            // On first load FullPath.Text is assigned from the query string further down, and this
            // check is repeated right after that assignment. Here it applies to the path restored
            // on postback.
            if (FullPath.Text.Contains("37EFFB87-BB09-424B-A600-C63EEE0498E7") == true)
            {
                Impersonated = true;
                m_ShowDownload = false;
            }

            // Per-domain group policy flags. HideComments drives m_dontShowComments. NoRecent@4
            // later forces display mode 1 on first load.
            m_dontShowComments = user.ClusterSettings.GetUserBooleabValue(new Guid(SessionDomainId), "HideComments", false, "group_policy");
            m_NoRecent = user.ClusterSettings.GetUserBooleabValue(new Guid(SessionDomainId), "NoRecent@4", false, "group_policy");

            m_AllowPersonTag = user.ClusterSettings.GetBooleanValue("PersonalTag", false, "cluster_settings");            

            // The read-only cookie hides the policy section and forces mode 0. The guest check
            // comes after it, so a guest that also has the read-only cookie ends in mode 1.
            m_ShowPolicy = user.TallanorCloud.IsPolicyEnabled();
            if (m_ReadOnlyCookie == true)
            {
                m_ShowPolicy = false;
                SessionDisplayMode = 0;
            }

            if (SessionIsGuest == true)
            {
                SessionDisplayMode = 1;
            }

            // The postback path: the public fields have reset to their defaults, so manage and
            // download flags come back from ViewState strings, compared case-insensitively.
            if (Page.IsPostBack == true)
            {
                string manage = ViewState["manage"] as string;
                string download = ViewState["download"] as string;
                // Uses the display name, not the full path. A long name is shortened to its first
                // and last 98 characters, so the suffix survives and the class still resolves.
                FileClass = SuffixMap.GetFileClass(DisplayPath.Text);
                
                if (string.IsNullOrEmpty(manage) == false)
                {
                    if (string.Compare(manage, "true", true) == 0)
                    {
                        m_Manage = true;
                    }
                }

                if (string.IsNullOrEmpty(download) == false)
                {
                    if (string.Compare(download, "false", true) == 0)
                    {
                        m_ShowDownload = false;
                    }
                }                                                

                // On postback, text formats are tested before the picture class. The first-load
                // path tests the picture class first.
                if (user.TallanorAppMgr.IsSupportedTextFormat(FullPath.Text) == true)
                {
                    IsText = true;  
                }
                else if (string.Compare("filepic", FileClass, true) == 0)
                {
                    // Undoes the first-load substitution, where '|' was stored as '#' and ':' as
                    // '+'. Two leading-slash checks strip at most two slashes, so "//a/b.png"
                    // becomes "a/b.png".
                    string RelPath = FullPath.Text.Replace('#', '|').Replace('+', ':');

                    if (RelPath.StartsWith("/"))
                        RelPath = RelPath.Substring(1);

                    if (RelPath.StartsWith("/"))
                        RelPath = RelPath.Substring(1);

                    // '&' and ''' are percent-escaped so the path stays one query value. The width
                    // is WindowWidth minus 20, so 256 gives w=236. The "bx" tick value changes on
                    // every request, so the URL is never the same twice.
                    FileImg = "/storage/thumb.dn?n=1&f=" + RelPath.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&w=" + (WindowWidth - 20) + "&bx=" + DateTime.Now.Ticks;
                    IconWidth = "" + (WindowWidth - 20);
                    PreviewPanel.Visible = true;
                }
                else if (user.TallanorAppMgr.IsSupportedPreviewFormat(FullPath.Text) == true)
                {
                    string RelPath = FullPath.Text.Replace('#', '|').Replace('+', ':');

                    if (RelPath.StartsWith("/")) RelPath = RelPath.Substring(1);

                    // Integer arithmetic sets the height to 11/9 of the width. For example, 980 *
                    // 11 / 9 = 10780 / 9 = 1197, with the remainder dropped.
                    int Height = (WindowWidth * 11 / 9);

                    FileImg = "/storage/view.dn?&n=1&b=1&f=" + RelPath.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&w=" + WindowWidth + "&h=" + Height + "&et="+HttpUtility.UrlEncode(ETag)+"&bx=" + DateTime.Now.Ticks;
                    IconWidth = "" + (WindowWidth);
                    PreviewPanel.Visible = true;
                }                                
            }
            else
            {
                // The first-load path reads these query values: f = path, m = manage, s = size, v
                // = vendor data, ww = window width, npr = skip preview, cw = write flag, et =
                // preview version.
                string f = Request.QueryString["f"];
                string manage = Request.QueryString["m"];
                string s = Request.QueryString["s"];
                string v = Request.QueryString["v"];
                string ww = Request.QueryString["ww"];
                string npr = Request.QueryString["npr"];

                string cw = Request.QueryString["cw"];

                // string.Compare with a null cw returns a non-zero value, so a missing "cw" leaves
                // CanWrite unchanged without throwing.
                if (string.Compare(cw, "1") == 0)
                    CanWrite = true;
           
                ETag = Request.QueryString["et"];
                                
                // The path is kept only when it is non-null and contains none of '"', '<', '>' or
                // '*'. Otherwise it becomes empty, so the later string calls work on "" rather
                // than null.
                if (f != null && f.IndexOf('"') == -1 && f.IndexOf('<') == -1 && f.IndexOf('>') == -1 && f.IndexOf('*') == -1) { }
                else
                    f = "";

                // Only one leading slash is removed here. The preview branches strip a second one
                // from RelPath.
                if (f.StartsWith("/")) f = f.Substring(1);

                // RelPath keeps the form that uses '|' and ':'. The storage URLs need that form,
                // while f is converted just below.
                string RelPath = f;

                // Only the exact value "1" enables management. It is stored as "true" because the
                // postback branch compares against "true".
                if (string.IsNullOrEmpty(manage) == false)
                {
                    if (string.Compare(manage, "1") == 0)
                    {
                        m_Manage = true;
                        ViewState["manage"] = "true";
                    }
                }

                // VendorData is always assigned, so an absent "v" clears any earlier value.
                if (string.IsNullOrEmpty(v) == false)
                {
                    VendorData.Value = v;
                }
                else
                {
                    VendorData.Value = "";
                }


                // The client width is reduced by 20 before it is stored. For example, ww=1000
                // gives WindowWidth 980, and the thumbnail then asks for 960.
                if (string.IsNullOrEmpty(ww) == false)
                {
                    int ww2 = WindowWidth;
                    int.TryParse(ww, out ww2);
                    ww2 = ww2 - 20;
                    WindowWidth = ww2;
                }

                // The path is stored in the label with '|' as '#' and ':' as '+'. Every later user
                // of FullPath.Text converts back when it builds a storage URL.
                f = f.Replace('|', '#').Replace(':', '+');

                FullPath.Text = f;

                if (FullPath.Text.Contains("37EFFB87-BB09-424B-A600-C63EEE0498E7") == true)
                {
                    Impersonated = true;
                    FullPath.Visible = false;
                    m_ShowDownload = false;
                }

                // The size shows as formatted text and as a raw hidden value. A size of 0 on an
                // IsHPPackage system reveals the button whose handler runs HandleRelink.
                if (string.IsNullOrEmpty(s) == false)
                {
                    long LongV = 0;
                    long.TryParse(s, out LongV);
                    SizeDisplay.Text = "(" + FormatBytes(LongV) + ")";
                    FileSize.Value = "" + LongV;

                    if (LongV == 0 && user.TallanorCloud.IsHPPackage() == true)
                    {
                        RecoverLargeFile.Visible = true;
                    }
                }

                // The display name is the last '/' segment of f. When it is 200 characters or
                // longer, it is cut to 98 + "..." + 98 = 199 characters.
                string[] commands = f.Split('/');

                DisplayPath.Text = commands[commands.Length - 1];

                if (DisplayPath.Text.Length < 200)
                {

                }
                else
                {
                    string s1 = DisplayPath.Text.Substring(0, 98);
                    string s2 = DisplayPath.Text.Substring(DisplayPath.Text.Length - 98);

                    DisplayPath.Text = s1 + "..." + s2;
                }

                // On first load the class comes from the whole path. The postback branch uses the
                // display name.
                FileClass = SuffixMap.GetFileClass(f);

                // Any non-empty "npr" value, or an impersonated path, skips setting up the preview
                // entirely.
                if (Impersonated == false && string.IsNullOrEmpty(npr) == true)
                {
                    
                                                            
                    // f has already lost one leading slash, so this removes a second. For example,
                    // f "//x.png" becomes "/x.png", and RelPath then becomes "x.png".
                    if (string.Compare("filepic", FileClass, true) == 0)
                    {
                        if (RelPath.StartsWith("/")) RelPath = RelPath.Substring(1);
                        FileImg = "/storage/thumb.dn?n=1&f=" + RelPath.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&w=" + (WindowWidth - 20) + "&bx=" + DateTime.Now.Ticks;
                        IconWidth = "" + (WindowWidth - 20);
                        PreviewPanel.Visible = true;
                    }
                    else if (user.TallanorAppMgr.IsSupportedTextFormat(FullPath.Text) == true)
                    {
                        IsText = true;
                    }
                    else if (user.TallanorAppMgr.IsSupportedPreviewFormat(FullPath.Text) == true)
                    {
                        if (RelPath.StartsWith("/")) RelPath = RelPath.Substring(1);

                        int Height = (WindowWidth * 11 / 9);
                        // Same size rule as the postback preview: width WindowWidth and height
                        // 11/9 of it, with the version tag and a tick value added.
                        FileImg = "/storage/view.dn?b=1&f=" + RelPath.Replace("&", "%26").Replace("'", "%27").Replace('+', ':').Replace('#', '|') + "&w=" + WindowWidth + "&h=" + Height + "&et=" + HttpUtility.UrlEncode(ETag) + "&bx=" + DateTime.Now.Ticks;
                        IconWidth = "" + (WindowWidth);
                        PreviewPanel.Visible = true;
                    }
                }

                // The NoRecent policy overrides the mode-0 choice that the read-only cookie made
                // above.
                if (m_NoRecent == true)
                    SessionDisplayMode = 1;

                // Only modes 0 and 1 load panel data. Any other mode loads neither set of panels.
                if (SessionDisplayMode == 1)
                {
                    LoadDisplayMode1Info();                   
                }
                else if (SessionDisplayMode == 0)
                {
                    LoadDisplayMode0Info();            
                }                

                // Lock state is loaded only on first load. The lock and unlock handlers call
                // LoadLock again after a successful change.
                LoadLock();
                
            }

            // Runs on every request. Preview is offered when any web app registered for "preview"
            // is returned for this path, unless the path is impersonated.
            List<user.TallanorApp> apps = user.GladUserAppMgr.GetWebApps(SessionDomainId, SessionUserId, "preview", FullPath.Text);
            if (apps == null || apps.Count == 0)
            {
                m_Preview = false;
            }
            else
            {
                m_Preview = true;
            }

            if (Impersonated == true)
                m_Preview = false;

            // A missing "y-glad-token" cookie throws here and the catch swallows it, leaving
            // m_ReadOnly false. A successful ticket lookup whose LapseSeconds is 888 makes the
            // page read-only and hides revisions.
            try
            {
                string glad_token = Request.Cookies["y-glad-token"].Value;
                user.GuidResult r = user.AccessTicket.GetUserGuidByIdentityTicket(glad_token);
                if (r.Success == true && r.LapseSeconds == 888)
                {
                    m_ReadOnly = true;
                    RevisionPanel.Visible = false;
                }
            }
            catch (Exception)
            {

            }

            
            // Matches the extension anywhere in the lowercased path, not only at the end. The
            // first match in the order mp3, wav, ogg, mp4 wins. The download.dn URL is the
            // default. The storage session URL replaces it only when the session succeeded, has no
            // DAREPwd and carries no Meta entries.
            if (FullPath.Text.ToLower().Contains(".mp3") == true)
            {
                m_IsAudio = true;
                m_Format = "mp3";
                VideoFile = "/storage/download.dn?f=" + FullPath.Text.Replace("'", "%27");
                user.DownloadResult ur = NSClient.Storage_CreateDownloadSession(FullPath.Text);                
                if (ur != null && ur.Success == true && string.IsNullOrEmpty(ur.DAREPwd) == true)
                {
                    if (ur.Meta == null || ur.Meta.Count==0)
                        VideoFile = ur.Url;
                }
            }
            else if (FullPath.Text.ToLower().Contains(".wav") == true)
            {
                m_IsAudio = true;
                m_Format = "wav";
                VideoFile = "/storage/download.dn?f=" + FullPath.Text.Replace("'", "%27");
                user.DownloadResult ur = NSClient.Storage_CreateDownloadSession(FullPath.Text);
                if (ur != null && ur.Success == true && string.IsNullOrEmpty(ur.DAREPwd) == true)
                {
                    if (ur.Meta == null || ur.Meta.Count == 0)
                        VideoFile = ur.Url;
                }
            }
            else if (FullPath.Text.ToLower().Contains(".ogg") == true)
            {
                m_IsAudio = true;
                m_Format = "ogg";
                VideoFile = "/storage/download.dn?f=" + FullPath.Text.Replace("'", "%27");
                user.DownloadResult ur = NSClient.Storage_CreateDownloadSession(FullPath.Text);
                if (ur != null && ur.Success == true && string.IsNullOrEmpty(ur.DAREPwd) == true)
                {
                    if (ur.Meta == null || ur.Meta.Count == 0)
                        VideoFile = ur.Url;
                }
            }
            else if (FullPath.Text.ToLower().Contains(".mp4") == true)
            {
                m_IsVideo = true;
                VideoFile = "/storage/download.dn?f=" + FullPath.Text.Replace("'", "%27");
                user.DownloadResult ur = NSClient.Storage_CreateDownloadSession(FullPath.Text);
                if (ur != null && ur.Success == true && string.IsNullOrEmpty(ur.DAREPwd) == true)
                {
                    if (ur.Meta == null || ur.Meta.Count==0)
                    {
                        int index = ur.Url.IndexOf("/storage/filesvr.dn");

                        if (index != -1)
                            ur.Url = ur.Url.Substring(index);

                        VideoFile = ur.Url;
                    }
                }
            }
            

            // The comparison is exact and case-sensitive. Any class not listed, including the
            // default "fileunknown", gets the last entity.
            if (FileClass == "filepdf") FileClassIcon = "&#x12E;";
            else if (FileClass == "fileppt") FileClassIcon = "&#x130;";
            else if (FileClass == "filexls") FileClassIcon = "&#x127;";
            else if (FileClass == "filedoc") FileClassIcon = "&#x135;";
            else if (FileClass == "filepic") FileClassIcon = "&#x129;";
            else if (FileClass == "filezip") FileClassIcon = "&#x123;";
            else if (FileClass == "filetext") FileClassIcon = "&#x132;";
            else FileClassIcon = "&#x133;";

        }

        /// <summary>
        /// Hides every lock control before asking the service. Each early return therefore leaves
        /// the lock section hidden and only ErrorMsg set. Any exception is swallowed with the same
        /// result.
        /// </summary>
        void LoadLock()
        {
            try
            {
                VelteZo.WcfClientLibStorage NSClient = this.NSClient;
                // Sets the origin header value on the client instance before the lock query.
                NSClient.x_glad_origin = "portal";

                LockBtn.Visible = false;
                UnlockBtn.Visible = false;
                LockImg.Visible = false;
                LockPanel.Visible = false;

                user.Result bizResult = NSClient.Storage_WhoHasLockFile(FullPath.Text);
                if (bizResult == null)
                {
                    ErrorMsg.Text = ""+GetLocalResourceObject("File_LoadLock_Failed_to_load_information");
                    return;
                }

                if (bizResult.Success == false)
                {
                    ErrorMsg.Text = "" + GetLocalResourceObject("File_LoadLock_Failed_to_load") + bizResult.Reason;
                    return;
                }

                // Non-admins see nothing when the service reports "Not supported" in Context.
                // Admins carry on to the normal display.
                if (SessionIsAdmin == false && string.Compare(bizResult.Context, "Not supported", true) == 0)
                {
                    return;
                }

                string path = FullPath.Text;
                if (path.StartsWith("/")) path = path.Substring(1);
                // An empty path, after the leading slash is removed, shows no lock information.
                if (string.IsNullOrEmpty(path))
                    return;

                // An empty Reason means the file is unlocked. Otherwise Reason holds tab-separated
                // lock fields, and the count chooses the format: 2 fields are owner and user id,
                // and 4 fields are owner, location, a third value and the lock type.
                if (string.IsNullOrEmpty(bizResult.Reason) == false)
                {

                    string[] cols = bizResult.Reason.Split('\t');

                    if (cols.Length == 2)
                    {
                        LockBtn.Visible = false;

                        // In the two-field form, unlocking is offered to admins and to the user
                        // whose id matches the second field, compared case-insensitively.
                        if (SessionIsAdmin == true || string.Compare(SessionUserId, cols[1], true) == 0)
                        {
                            UnlockBtn.Visible = true;
                        }

                        LockImg.Visible = true;
                        LockImg.ImageUrl = "images/lockfile.png";
                        LockPanel.Visible = true;
                        LockType.Value = "1";
                        LockInfo.Text = ""+GetLocalResourceObject("File_LoadLock_Locked_by") + cols[0];

                        if (cols[0].ToLower().Contains(AccountEmail.ToLower()))
                            cols[0] = "me";

                    }
                    else if (cols.Length == 4)
                    {

                        // In the four-field form, ownership is decided by whether the owner field
                        // contains the account email, ignoring case.
                        if (SessionIsAdmin == true || cols[0].ToLower().Contains(AccountEmail.ToLower()))
                        {
                            UnlockBtn.Visible = true;
                        }

                        if (cols[0].ToLower().Contains(AccountEmail.ToLower()))
                            cols[0] = "me";

                        // The location "web" is the host id that LockBtn_Click sets, so web locks
                        // show no suffix. For example, owner "ann" at location "pc1" shows "Locked
                        // by ann @pc1".
                        if (cols[1] == "web")
                            LockInfo.Text = "" + GetLocalResourceObject("File_LoadLock_Locked_by") + cols[0];
                        else
                            LockInfo.Text = "" + GetLocalResourceObject("File_LoadLock_Locked_by") + cols[0] + " @" + cols[1];
                        LockImg.Visible = true;
                        LockImg.ImageUrl = "images/lockfile.png";
                        LockPanel.Visible = true;
                        // The fourth field becomes the lock type in the hidden field. Two-field
                        // locks always record "1".
                        LockType.Value = cols[3];
                    }
                    else
                    {
                        LockInfo.Text = "" + GetLocalResourceObject("File_LoadLock_Invalid_lock_info");
                    }
                }
                else
                {
                    LockInfo.Text = "" + GetLocalResourceObject("File_LoadLock_File_is_not_locked");
                    LockBtn.Visible = true;
                    UnlockBtn.Visible = false;
                    LockImg.Visible = true;
                    LockImg.ImageUrl = "images/unlock.png";
                    LockPanel.Visible = true;
                }
            }
            catch (Exception)
            {

            }


        }



        /// <summary>
        /// Loads the metadata flags first, then up to ChangesCount change entries. Each entry is
        /// rewritten in place for display: last path segment, relative time, localized action
        /// label, first name and user id. The list is then bound to ChangesRepeater.
        /// </summary>
        void LoadChangeHistory()
        {
            user.Result r = NSClient.Storage_LoadMetaData(FullPath.Text);
            if (r != null && string.Compare(r.Context, "true", true) == 0)
            {
                RevisionPanel.Visible = true;
            }
            else
            {
                RevisionPanel.Visible = false;
            }

            // A Context1 of "true" hides download, revisions and shares. It overrides the Context
            // check just above.
            if (r != null && string.Compare(r.Context1, "true", true) == 0)
            {
                m_ShowDownload = false;
                RevisionPanel.Visible = false;
                SharesPanel.Visible = false;
            }

            user.TallanorChangesResult bizResult = 
                NSClient.Storage_GetFileChanges(FullPath.Text,ChangesCount);

            MoreResults.Visible = false;

            if (bizResult == null)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("FolderInfo_LoadMeta_Failed_to_load_information");
            }
            else
            {
                if (bizResult.Success == false)
                {
                    ErrorMsg.Text = "" + GetLocalResourceObject("FolderInfo_LoadMeta_Failed_to_load") + bizResult.Reason;
                }
                else
                {
                    if (bizResult.Changes.Count == 0)
                    {
                        EmptyPanel.Visible = true;
                    }
                    else
                    {
                        // Admins always see who made each change. For others, a role with
                        // NoShowUpdater hides it. Role lookup errors are swallowed and leave names
                        // shown.
                        bool ShowUser = true;

                        try
                        {
                            if (!SessionIsAdmin)
                            {
                                user.TallanorRole Role = user.GladRoleMgr.GetUserRole(new Guid(SessionDomainId), new Guid(SessionUserId));

                                if (Role != null)
                                {
                                    if (Role.NoShowUpdater == true)
                                    {
                                        ShowUser = false;
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }


                        EmptyPanel.Visible = false;
                        Dictionary<string, string> nameCache = new Dictionary<string, string>();
                        Dictionary<string, string> usercache = new Dictionary<string, string>();

                        foreach (user.GladFileChangeEntry entry in bizResult.Changes)
                        {
                            string[] files = entry.ResolvedFileName.Split('/');
                            entry.FileName = files[files.Length - 1];

                            // t1 defaults to now, so the time difference is measured against a
                            // second reading of the clock.
                            DateTime t1 = DateTime.Now;

                            DateTime.TryParse(entry.TraceTime, out t1);

                            DateTime t2 = DateTime.Now;

                            TimeSpan dif = t2 - t1;

                            // A time in the future is clamped to 10 ticks, so it shows as less
                            // than a minute.
                            if (t2.Ticks < t1.Ticks)
                                dif = new TimeSpan(10);


                            // Only the largest non-zero unit is shown. For example, 1 day 3 hours
                            // shows "1" plus the days label, and 45 seconds shows the
                            // less-than-a-minute label.
                            if (dif.Days > 0)
                                entry.TraceTime = dif.Days + StrDaysAgo.Text;
                            else if (dif.Hours > 0)
                                entry.TraceTime = dif.Hours + StrHoursAgo.Text;
                            else if (dif.Minutes > 0)
                                entry.TraceTime = dif.Minutes + StrMinsAgo.Text;
                            else
                                entry.TraceTime = StrLessMin.Text;


                            // For a rename, a Trace starting with "^^" carries the name to show
                            // after the "from" label. Otherwise the current file name is shown.
                            if (entry.Action == "rename")
                            {
                                entry.Action = StrRenamed.Text;
                                if (entry.Trace.StartsWith("^^"))
                                {
                                    entry.FileName = StrFrom.Text + ""+entry.Trace.Substring(2);
                                }
                                else
                                {
                                    entry.FileName = StrFrom.Text + "" + entry.FileName;
                                }
                            }
                            else if (entry.Action == "updatefile")
                            {
                                entry.Action = StrUpload.Text;
                                entry.FileName = "";
                            }
                            else if (entry.Action == "deletefile")
                            {
                                entry.Action = StrDelete.Text;
                                entry.FileName = "";
                            }
                            else if (entry.Action == "accessfile")
                            {
                                entry.Action = StrAccess.Text;
                                entry.FileName = "";
                            }
                            else if (entry.Action == "createdir")
                            {
                                entry.Action = StrCreateFolder.Text;
                                entry.FileName = "";
                            }
                            else if (entry.Action == "addcomment")
                            {
                                entry.Action = StrAddComment.Text;
                                entry.FileName = entry.Trace;
                            }
                            else
                            {
                                entry.FileName = "";
                            }

                            // The first two characters of the email serve as the fallback short
                            // name until a user record supplies a first name.
                            entry.AbbrevName = entry.UserEmail.Substring(0, 2);

                            try
                            {
                                // Both caches are filled together, so a hit in nameCache means
                                // usercache has the same key. Emails with no user record are not
                                // cached and are looked up again for each entry.
                                if (nameCache.ContainsKey ( entry.UserEmail))
                                {
                                    entry.AbbrevName = nameCache[entry.UserEmail];
                                    entry.UserId = usercache[entry.UserEmail];
                                }
                                else
                                {
                                    user.SingleUser singleUser = user.GladUserMgr.GetUserObjectByEmail(entry.UserEmail);

                                    if (singleUser != null)
                                    {
                                        entry.AbbrevName = singleUser.FirstName;

                                        nameCache[entry.UserEmail] = entry.AbbrevName;
                                        usercache[entry.UserEmail] =  singleUser.UserGuid.ToString();
                                        entry.UserId = singleUser.UserGuid.ToString();
                                    }
                                }
                                                                
                            }
                            catch (Exception)
                            {
                            }

                            // The own-email check runs after the lookup, so the lookup uses the
                            // real address. Only the shown email changes to the "You" label.
                            if (string.Compare(entry.UserEmail, AccountEmail, true) == 0)
                            {
                                entry.UserEmail = ""+StrYou.Text;
                            }


                            // Hiding overwrites the short name and email after every other step,
                            // so no resolved name is shown.
                            if (ShowUser == false)
                            {
                                entry.AbbrevName = "TU";
                                entry.UserEmail = "Team User";
                            }

                        }
                    }


                    // A full page, where the count equals the request, suggests more entries may
                    // exist, so the More button appears. A shorter page hides it.
                    if (ChangesCount == bizResult.Changes.Count)
                        MoreResults.Visible = true;
                    else
                        MoreResults.Visible = false;



                    ChangesRepeater.DataSource = bizResult.Changes;
                    ChangesRepeater.DataBind();
                }
            }
        }

        /// <summary>
        /// Lists a container page by page with the session user's id, following the returned
        /// marker. It stops when the marker is empty or the literal text "null". A failed or empty
        /// page returns that page's result directly.
        /// </summary>
        user.DirResult LoadDirContent(string Container)
        {
            user.DirResult DResult = new user.DirResult();
            DResult.Success = true;

            DResult.Contents = new List<user.FileNode>();

            GladNameSpaceLib.StorageAPI API = new GladNameSpaceLib.StorageAPI(new Dictionary<string, string>());

            string marker = null;

            while (true)
            {
                user.DirResult cResult = API.Dir(new Guid(SessionUserId), Container, false, marker, 0, null);

                if (cResult.Success == false)
                    return cResult;

                if (cResult.Contents.Count == 0)
                    return cResult;

                foreach (user.FileNode fn in cResult.Contents)
                {
                    DResult.Contents.Add(fn);
                }

                if (string.IsNullOrEmpty(cResult.Marker) == true)
                    break;

                if (string.Compare(cResult.Marker, "null") == 0)
                    break;

                marker = cResult.Marker;
            }

            return DResult;
        }

        /// <summary>
        /// Records one chunk folder together with the newest LastModified among its files. The time
        /// starts at 1 Jan 1950 so any real time beats it. A folder that lists with an error, or
        /// that holds a sub-folder, is not added.
        /// </summary>
        void AddChunkEntry(string Path, List<ChunkEntry> lc)
        {
            user.DirResult result = LoadDirContent(Path);
            if (result.Success == false)
                return;

            ChunkEntry Entry = new ChunkEntry();
            Entry.m_Url = Path;
            Entry.m_LastChukTime = new DateTime(1950, 1, 1);

            foreach (user.FileNode fn in result.Contents)
            {
                if (fn.IsFolder == true)
                    return;

                DateTime LastModified = DateTime.Parse(fn.LastModified);


                if (LastModified > Entry.m_LastChukTime)
                    Entry.m_LastChukTime = LastModified;
            }

            lc.Add(Entry);
        }

        /// <summary>
        /// Walks two folder levels under a fixed large-file container. Each second-level folder
        /// becomes a candidate chunk set, and files at either level are skipped.
        /// </summary>
        List<ChunkEntry> LoadChunkEntries()
        {
            List<ChunkEntry> lc = new List<ChunkEntry>();
            user.DirResult largeFileFolders = LoadDirContent("43811DCD-8C5A-4EF9-B903-2EEA9CE88487/largefile");

            if (largeFileFolders.Success == false)
                return lc;

            foreach (user.FileNode fn in largeFileFolders.Contents)
            {
                if (fn.IsFolder == false)
                    continue;

                user.DirResult fileChunkFolders = LoadDirContent("43811DCD-8C5A-4EF9-B903-2EEA9CE88487/largefile/"+fn.Key);

                if (fileChunkFolders.Success == false)
                    continue;

                foreach (user.FileNode fn2 in fileChunkFolders.Contents)
                {
                    if (fn2.IsFolder == false)
                        continue;

                    AddChunkEntry("43811DCD-8C5A-4EF9-B903-2EEA9CE88487/largefile/" + fn.Key + "/" + fn2.Key, lc);
                }
            }

            return lc;
        }

        /// <summary>
        /// Picks exactly one chunk set whose newest chunk is no later than the file's LastUpload
        /// and at most 5 minutes before it. For example, with LastUpload at 10:00, a 9:57 set
        /// matches, a 9:54 set is 6 minutes off and a 10:01 set is later. A sole match is linked
        /// through a PUT carrying a manifest header, then the displayed size is refreshed.
        /// </summary>
        void HandleRelink()
        {
            List<ChunkEntry> lc = LoadChunkEntries();
            if (lc.Count == 0)
            {
                ErrorMsg.Text = ""+LocNoLarFilChuFou.Text;
                return;
            }

            user.BasicFileInfo bInfo = NSClient.Storage_GetBasicFileInfo(FullPath.Text);

            if (bInfo == null || bInfo.Success == false)
            {
                ErrorMsg.Text = ""+LocFaiToRetFilInf.Text;
                return;
            }


            DateTime LastUpload = DateTime.Parse(bInfo.LastUpload);

            List<ChunkEntry> match = new List<ChunkEntry>();

            foreach (ChunkEntry entry in lc)
            {
                if (LastUpload < entry.m_LastChukTime)
                    continue;

                if ((LastUpload - entry.m_LastChukTime).TotalMinutes > 5)
                    continue;

                match.Add(entry);
            }

            if (match.Count == 0)
            {
                ErrorMsg.Text = ""+LocNoMatChuFou.Text;
                return;
            }

            // More than one candidate is refused rather than guessed, so the manifest always names
            // one chunk folder.
            if (match.Count > 1)
            {
                ErrorMsg.Text = ""+LocMulMatChuFou.Text;
                return;
            }


            // A zero-length PUT to the local upload endpoint. The session cookie is forwarded so
            // the endpoint sees this user. The target path is sent URL-encoded in x-glad-altpath,
            // and the chunk folder goes in X-Object-Manifest.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://localhost/storage/proxiedupload.up");
            req.Headers["Cookie"] = "y-glad-token=" + Request.Cookies["y-glad-token"].Value + ";";
            req.Headers["x-glad-altpath"] = System.Web.HttpUtility.UrlEncode(FullPath.Text);
            req.Method = "PUT";
            req.Headers["X-Object-Manifest"] = match[0].m_Url;
            req.Timeout = 60000;
            req.ContentLength = 0;
            Stream Str = req.GetRequestStream();

            WebResponse resp = null;
            try
            {
                // The empty request body must be closed before GetResponse sends the request.
                Str.Flush();
                Str.Close();
                Str = null;

                resp = req.GetResponse();

         


                HttpWebResponse resp2 = (HttpWebResponse)resp;

                // Only 200 and 201 count as success. A non-success status that does not throw is
                // reported by name.
                if (resp2.StatusCode == HttpStatusCode.OK || resp2.StatusCode == HttpStatusCode.Created)
                { }
                else
                {
                    ErrorMsg.Text = ""+LocFaiToRel.Text+": " + resp2.StatusCode.ToString();
                    return;
                }

                // Reloads file info so the size shown reflects the linked chunks.
                bInfo = NSClient.Storage_GetBasicFileInfo(FullPath.Text);

                if (bInfo == null || bInfo.Success == false)
                {
                    ErrorMsg.Text = ""+LocFaiToRetFilInf.Text;
                    return;
                }

                SizeDisplay.Text = "(" + FormatBytes(bInfo.Size) + ")";
                FileSize.Value = "" + bInfo.Size;

            }
            catch (Exception exp)
            {
                ErrorMsg.Text = ""+LocFaiToRel.Text+": " + exp.Message;
            }
        }


        /// <summary>
        /// Tries GB, MB, KB, then bytes, and uses the first unit the value strictly exceeds,
        /// formatted to at most two decimals. For example, 1536 gives "1.5 KB", while exactly 1024
        /// is not greater than 1024 and gives "1024 Bytes".
        /// </summary>
        public string FormatBytes(long bytes)
        {
            string[] suffix = { "GB", "MB", "KB", "Bytes" };
            long mod = (long)Math.Pow(1024, suffix.Length - 1);
            foreach (string s in suffix)
            {
                if (bytes > mod) return String.Format("{0:##.##} {1}", decimal.Divide(bytes, mod), s);
                mod /= 1024;
            }
            return "0 Bytes";
        }




        /// <summary>
        /// Holds one parsed comment. The read-only properties expose the fields for data binding in
        /// CommentsReapter.
        /// </summary>
        private class GComment
        {
            public string m_User = "";
            public string m_Comment = "";
            public string m_Time = "";

            public string User
            {
                get
                {
                    return m_User;
                }
            }

            public string Comment
            {
                get
                {
                    return m_Comment;
                }
            }

            public string Time
            {
                get
                {
                    return m_Time;
                }
            }
        }

        /// <summary>
        /// Sets revision, download and share visibility from the metadata flags as
        /// LoadChangeHistory does, then splits Reason into a description and comments. Comments are
        /// bound only when the fixed marker string appears.
        /// </summary>
        void LoadMeta()
        {
            user.Result r = NSClient.Storage_LoadMetaData(FullPath.Text);
            if (r != null && string.Compare(r.Context, "true", true) == 0)
            {
                RevisionPanel.Visible = true;
            }
            else
            {
                RevisionPanel.Visible = false;
            }

            if (r != null && string.Compare(r.Context1, "true", true) == 0)
            {
                m_ShowDownload = false;
                RevisionPanel.Visible = false;
                SharesPanel.Visible = false;
            }

            if (r == null)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_LoadLock_Failed_to_load_information");
                return;
            }

            if (r.Success == false)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_LoadLock_Failed_to_load") + r.Reason;
                return;
            }

            // Everything before the marker is the description. After the marker come comment lines
            // separated by '\n', each with tab-separated user, time and text. For example, "Notes"
            // + marker + "ann\tt1\tHi" gives the description "Notes" and one comment.
            int index = r.Reason.IndexOf("{FD748502-901E-4A5C-B5B4-198275E8ACA6}");

            if (index == -1)
            {
                Description.Text = r.Reason;
            }
            else
            {
                string Comments = r.Reason.Substring(index);
                string description = r.Reason.Substring(0, index);
                // Removes the 38-character marker itself from the comment section.
                Comments = Comments.Substring(38);

                if (description == null) description = "";
                Description.Text = description;
               

                List<GComment> comments = new List<GComment>();

                string[] commentCols = Comments.Split('\n');

                for (int i = 0; i < commentCols.Length; i++)
                {
                    string[] reasonCols = commentCols[i].Split('\t');

                    // Lines with fewer than three tab columns are skipped, including the empty
                    // piece after a trailing '\n'. Columns beyond the third are ignored.
                    if (reasonCols.Length < 3)
                    { }
                    else
                    {
                        GComment c = new GComment();

                        c.m_User = reasonCols[0];
                        c.m_Time = reasonCols[1];
                        c.m_Comment = reasonCols[2];

                        comments.Add(c);
                    }
                }

              
                CommentsReapter.DataSource = comments;

                CommentsReapter.DataBind();
            }


           
        }



        /// <summary>
        /// Sends the text when it is 260 characters or fewer. Success changes nothing on screen
        /// because the box already shows the new text.
        /// </summary>
        protected void UpdateDesc_Click(object sender, EventArgs e)
        {
            if (Description.Text.Length > 260)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_UpdateDesc_Click_Description_text_is_too_long__max_256_characters_is_allowed");
                return;
            }

            user.Result r = NSClient.Storage_UpdateDescription(FullPath.Text, Description.Text);
            if (r == null)
            {
               ErrorMsg.Text = ""+GetLocalResourceObject("File_UpdateDesc_Click_Failed_to_update");
            }
            else if (r.Success == false)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_UpdateDesc_Click_Failed_to_update") + " : " + r.Reason;
            }
        }

        /// <summary>
        /// Limited to 512 characters. After a successful add the input is cleared and LoadMeta
        /// reloads the description and comment list.
        /// </summary>
        protected void AddComment_Click(object sender, EventArgs e)
        {
            if (NewComments.Text.Length > 512)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_AddComment_Click_Comment_text_is_too_long__max_512_characters_is_allowed");
                return;
            }

            user.Result r = NSClient.Storage_AddComment(FullPath.Text, SessionFullName, NewComments.Text);
            
            if (r == null)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_AddComment_Click_Failed_to_add_comment");
            }
            else if (r.Success == false)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_AddComment_Click_Failed_to_add_comment") + " : " + r.Reason;
            }
            else
            {
                NewComments.Text = "";
                LoadMeta();
            }
        }

        /// <summary>
        /// Sets the host id to "web" before locking. LoadLock later shows locks from that location
        /// without a suffix.
        /// </summary>
        protected void LockBtn_Click(object sender, EventArgs e)
        {
            VelteZo.WcfClientLibStorage NSClient = this.NSClient;
            NSClient.x_glad_ahostid = "web";

            user.Result r = NSClient.Storage_LockFile(FullPath.Text, SessionFullName, AccountEmail,SessionUserId);
            if (r == null)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_LockBtn_Click_Failed_to_lock_file");
            }
            else if (r.Success == false)
            {
                // When the lock fails, the localized template shows the current holder from Reason
                // and its location from Context.
                ErrorMsg.Text = LocFilIsLocByOBJFroLOC.Text.Replace("[$OBJECT]", r.Reason).Replace("[$LOCATION]", r.Context);
            }
            else
                LoadLock();
        }

        protected void UnlockBtn_Click(object sender, EventArgs e)
        {
            // Unlocking sends the cluster setting id as the second argument. After success,
            // LoadLock refreshes the buttons and lock text.
            user.Result r = NSClient.Storage_UnLockFile(FullPath.Text,user.Common.ClusterSettingId.ToString());
            if (r == null)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_UnlockBtn_Click_Failed_to_unlock_file");
            }
            else if (r.Success == false)
            {
                ErrorMsg.Text = ""+GetLocalResourceObject("File_UnlockBtn_Click_Failed_to_unlock_file") + " : " + r.Reason;
            }
            else
                LoadLock();
        }
                                               
        /// <summary>
        /// Resolves the path to its owner and relative path, then loads that file's tags. The
        /// special "#person#" tag ticks the personal-data box instead of appearing in the text, and
        /// the other tags are joined with spaces. It also binds the policies that apply to the
        /// resolved path.
        /// </summary>
        void LoadTags()
        {   
            user.FileResolveResult ResolveResult = NSClient.Storage_ResolveFile(FullPath.Text);

            if (ResolveResult == null)
            {  
                ErrorMsg.Text = ""+LocFaiToRes.Text;
                return;
            }

            if (ResolveResult.Success == false)
            { 
                ErrorMsg.Text = ""+LocFaiToRes.Text+": "+ResolveResult.Reason;
                return;
            }

            // Email objects cannot carry the personal tag, so the option is turned off for them.
            if (ResolveResult.ObjetcType == user.FileSysObjectType.Email)
            {
                m_AllowPersonTag = false;
            }


            List<user.GladTagEntry> tags = user.GladDBFileTags.GetFileTags(ResolveResult.UserId,
                ResolveResult.RelPath);

            string TagBox = "";

            foreach (user.GladTagEntry entry in tags)
            {
                if (string.IsNullOrEmpty(TagBox) == false)
                    TagBox += " ";
                
                if (entry.Tag == "#person#")
                {
                    ContainsPersonalData.Checked = true;
                }
                else
                {
                    TagBox += entry.Tag;
                }
                                
            }

            NewTag.Text = TagBox;
            Tags.Text = TagBox;

            user.UserPolicyEngine engine = new user.UserPolicyEngine(ResolveResult.UserId);
            engine.Load();

            PolicyRepeater.DataSource = engine.GetAppliedPolicies(ResolveResult.ResolvedPath);
            PolicyRepeater.DataBind();
        }


        /// <summary>
        /// The tag text is checked for '&lt;', '&gt;', '(', ')' and '"' both before and after the
        /// resolve call. Any hit clears the box and stops.
        /// </summary>
        protected void SaveEdit_Click(object sender, EventArgs e)
        {
            if ((NewTag.Text.Contains("<") == true || NewTag.Text.Contains(">") == true || 
                NewTag.Text.Contains("(") == true ||
                NewTag.Text.Contains(")") == true) ||
                NewTag.Text.Contains("\"") == true 
                )
            {
                ErrorMsg.Text = ""+LocIllChaDet.Text;
                NewTag.Text = "";
                return;
            }

            user.FileResolveResult ResolveResult = NSClient.Storage_ResolveFile(FullPath.Text);

            if (ResolveResult == null)
            {
                ErrorMsg.Text = ""+LocFaiToRes.Text;
                return;
            }

            if (ResolveResult.Success == false)
            {
                ErrorMsg.Text = ""+LocFaiToRes.Text+": "+ResolveResult.Reason;
                return;
            }

            if ((NewTag.Text.Contains("<") == true || NewTag.Text.Contains(">") == true ||
                NewTag.Text.Contains("(") == true ||
                NewTag.Text.Contains(")") == true) ||
                NewTag.Text.Contains("\"") == true
                )
            {
                ErrorMsg.Text = ""+LocIllChaDet.Text;
                NewTag.Text = "";
                return;
            }

            // The personal-data flag is stored as an ordinary tag appended to the space-separated
            // list.
            if (ContainsPersonalData.Checked == true)
                NewTag.Text = NewTag.Text + " #person#";
                

            // Empty text passes null, and other text passes the space-split array, to the same tag
            // update call.
            if (string.IsNullOrEmpty(NewTag.Text) == true)
            {
                user.GladDBFileTags.AddOrUpdateFileTags(ResolveResult.DomainId , ResolveResult.UserId, ResolveResult.RelPath, null);
            }
            else
            {
                string[] Cols = this.NewTag.Text.Split(' ');

                user.GladDBFileTags.AddOrUpdateFileTags(ResolveResult.DomainId, ResolveResult.UserId, ResolveResult.RelPath, Cols);
            }

            // LoadTags runs afterwards and rewrites both boxes from what is stored.
            Tags.Text = NewTag.Text;
            LoadTags();

        }

        /// <summary>
        /// Reached from the button that first load shows for zero-size files on IsHPPackage
        /// systems.
        /// </summary>
        protected void RecoverLargeFile_Click(object sender, EventArgs e)
        {
            HandleRelink();
        }

        protected void ShowActivities_Click(object sender, EventArgs e)
        {
            SessionDisplayMode = 1;
            LoadChangeHistory();
        }

        protected void ShowTeam_Click(object sender, EventArgs e)
        {
            SessionDisplayMode = 0;
            LoadMeta();
        }

        /// <summary>
        /// Switches to mode 1 but reloads only the tags. Full mode-1 loading happens on a later
        /// first load or through SharePanel_Click.
        /// </summary>
        protected void Button5_Click(object sender, EventArgs e)
        {
            SessionDisplayMode = 1;
            LoadTags();
        }
        /// <summary>
        /// Maps the cookie value to an image root with exact, case-sensitive matches. A null
        /// cookie, "classic", "legacy" and any unknown value all give the classic folder.
        /// </summary>
        public static string GetImageStringByCookieValue(HttpCookie mytheme)
        {
            string IMAGESTR = IMAGE_CLASSIC;

            if (mytheme != null)
            {
                if (mytheme.Value == "gray")
                {
                     IMAGESTR = IMAGE_GRAY;
                }
                else if (mytheme.Value == "classic")
                {
                    IMAGESTR = IMAGE_CLASSIC;
                }
                else if (mytheme.Value == "blue")
                {
                    IMAGESTR = IMAGE_BLUE;
                }
                else if (mytheme.Value == "mtgreen")
                {
                    IMAGESTR = IMAGE_GREEN;
                }
                else if (mytheme.Value == "mtblue")
                {
                    IMAGESTR = IMAGE_SKY;
                }
                else if (mytheme.Value == "mtorange")
                {
                    IMAGESTR = IMAGE_ORANGE;
                }
                else if (mytheme.Value == "mtred")
                {
                    IMAGESTR = IMAGE_RED;
                }
                else if (mytheme.Value == "mtmauve")
                {
                    IMAGESTR = IMAGE_MAUVE;
                }
                else if (mytheme.Value == "mtsteel")
                {
                    IMAGESTR = IMAGE_STEEL;
                }
                else if (mytheme.Value == "mtolive")
                {
                    IMAGESTR = IMAGE_OLIVE;
                }
                else if (mytheme.Value == "mtpink")
                {
                    IMAGESTR = IMAGE_PINK;
                }
                else if (mytheme.Value == "mtteal")
                {
                    IMAGESTR = IMAGE_TEAL;
                }
                else if (mytheme.Value == "legacy")
                {
                    IMAGESTR = IMAGE_CLASSIC;
                }
            }
            else
            {
                IMAGESTR = IMAGE_CLASSIC;
            }

            return IMAGESTR;
        }

        /// <summary>
        /// Asks for five more entries than last time and rebuilds the whole list.
        /// </summary>
        protected void MoreResults_Click(object sender, EventArgs e)
        {
            ChangesCount += 5;
            LoadChangeHistory();
        }


        /// <summary>
        /// LoadFileInfo must run before LoadShare, which reads the m_CanShare value it sets.
        /// </summary>
        void LoadDisplayMode1Info()
        {          
            LoadFileInfo();

            LoadMeta();
            LoadTags();           
            LoadShare();
        }

        void LoadDisplayMode0Info()
        {
            LoadFileInfo();
            LoadChangeHistory();
        }
        protected void SharePanel_Click(object sender, EventArgs e)
        {
            SessionDisplayMode = 1;
            LoadDisplayMode1Info();
        }

        protected void Act_Click(object sender, EventArgs e)
        {
            SessionDisplayMode = 0;
            LoadDisplayMode0Info();
        }
                        
        /// <summary>
        /// A failed or null result marks the file as neither readable nor shareable. The
        /// share-count label then shows the failure reason, or nothing when the result is null.
        /// Read access is required for sharing. Exceptions leave both flags at their current
        /// values.
        /// </summary>
        void LoadFileInfo()
        {
            try
            {
                user.TallanorFolderInfo dg = NSClient.Storage_GetFolderInfo(FullPath.Text);

                if (dg == null || dg.Success == false)
                {
                    m_CanRead = false;
                    m_CanShare = false;

                    SharesCount.Text = dg == null ? "" : dg.Reason;

                    return;
                }

                m_CanRead = dg.CanRead;
                m_CanShare = dg.CanShare;

                if (m_CanRead == false) //if can't read we will deny share
                    m_CanShare = false;
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// A path containing a fixed GUID string, or no share right, hides the share panel.
        /// Otherwise the panel shows the "not shared" text until the ACL enumeration succeeds and
        /// replaces it with a count.
        /// </summary>
        void LoadShare()
        {
            try
            {
                if (FullPath.Text.IndexOf("69A884C0-9F3B-4736-AF57-CCA7C3CDC1B8") != -1)
                {
                    SharesPanel.Visible = false;
                    return;
                }

                if (m_CanShare == false)
                {
                    SharesPanel.Visible = false;
                    return;
                }

                SharesPanel.Visible = true;

                SharesCount.Text = "" + GetLocalResourceObject("FolderInfo_LoadShare_This_folder_is_not_shared");

                string path = FullPath.Text;

                // When IsServo is true, the share lookup uses the resolved storage path for an
                // existing file, and otherwise the displayed path.
                if (IsServo == true)
                {
                    user.BasicFileInfo bi = NSClient.Storage_GetBasicFileInfo(FullPath.Text);

                    if (bi != null && bi.Success == true && bi.FileExist==true && string.IsNullOrEmpty(bi.ResolvedPath)==false)
                    {
                        path = bi.ResolvedPath;
                    }
                }

                user.PeerACLResult r = user.GladPeerShare.PeerEnumShareACL(new Guid(SessionUserId), path, false);

                if (r.Success == false)
                    return;

                UsersRepeater.DataSource = r.ACLList;
                UsersRepeater.DataBind();

                SharesCount.Text = string.Format(""+GetLocalResourceObject("FolderInfo_LoadShare_Folder_Shared_with__0__people"), r.ACLList.Count);
                   
               
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Writes or removes the "#person#" tag right away when the box changes, independent of
        /// SaveEdit_Click. It then reloads the tag view.
        /// </summary>
        protected void ContainsPersonalData_CheckedChanged(object sender, EventArgs e)
        {
            user.FileResolveResult ResolveResult = NSClient.Storage_ResolveFile(FullPath.Text);

            if (ResolveResult == null)
            {
                ErrorMsg.Text = ""+LocFaiToRes.Text;
                return;
            }

            if (ResolveResult.Success == false)
            {
                ErrorMsg.Text = ""+LocFaiToRes.Text +": "+ ResolveResult.Reason;
                return;
            }
            
            if (ContainsPersonalData.Checked == true)
            {
                user.GladDBFileTags.AddFileTag(ResolveResult.DomainId.ToString(), ResolveResult.UserId.ToString(), ResolveResult.RelPath, "#person#");
            }
            else
            {
                user.GladDBFileTags.DelFileTagEntry(ResolveResult.UserId.ToString(), ResolveResult.RelPath, "#person#");
            }

            LoadTags();
        }
    }
}
