/*
 * Handles an incoming share link: on the first request it resolves the "t" ticket and the "e"
 * parameter into one received share and fills the labels and public fields that describe it.
 * Branding settings are applied on every request, then applied again once SessionDomainId holds
 * the share owner's domain. Every failed lookup goes through ErrorCaseProcess, which clears the
 * share cookies, points FileBrowser at a close page and blanks the sender labels.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


using user;

namespace WelreTor
{
    public partial class ShareFileOpenFile : BasePage
    {
        /// <summary>
        /// Starts as "fileunknown"; Page_Load sets it to "filefolder" for a directory or to
        /// SuffixMap's class for a file.
        /// </summary>
        public string FileClass = "fileunknown";

        /// <summary>
        /// ErrorCaseProcess replaces this with "CloseWinCancel.htm" when the share cannot be
        /// opened.
        /// </summary>
        public string FileBrowser = "/webui/explorer4/index.html";

        public string ProdName = "Tallanor Cloud";

        /// <summary>
        /// Becomes true only when the Brand_ProductName setting is non-empty.
        /// </summary>
        public bool BrandedVersion = false;

        public string m_DriveIcon;


        public bool IsVideo = false;
        /// <summary>
        /// Holds the URL-encoded share path for files and stays empty for folders; for example "/a
        /// b.pdf" encodes to "%2fa+b.pdf".
        /// </summary>
        public string m_FileUri = "";
        public string m_DownloadFileUri = "";

        public bool m_IsMobile = false;

        public string bgImage = "images/bgpaper.jpg";

        public string m_DefaultAppId = "D3B60E43-50D3-46D5-A799-2C3CECF14238";
        /// <summary>
        /// Each extension keeps its leading dot and a trailing semicolon, including the last one.
        /// </summary>
        public string m_DefaultAppFileTypes =     ".pdf;.xps;.oxps;.xpz;"
                                                + ".docx;.docm;.dotx;.dotm;.doc;.dot;.rtf;.odt;.ott;"
                                                + ".xlsx;.xlsm;.xltx;.xltm;.xlam;.xlsb;.xls;.xlt;.csv;.dif;.ods;.ots;.pptx;.pptm;.potx;.potm;.ppsx;.ppsm;.ppt;.pps;.odp;.otp;.vsdx;.vsdm;.vstx;.vstm;.vssx;.vssm;.vdx;.vsx;.vtx;.vsd;.vss;.vst;.vdw;.mpp;.mpt;.mpx;.smg;.eml;.emlx;.epub;.html;.htm;.mht;.mhtml;.txt;.xml;.dwg;.dxf;.stl;"
                                                + ".tif;.tiff;.djvu;.dcm;.ps;.svg;.emf;.psd;.jpg;";


        /// <summary>
        /// The branding steps run on postbacks too, but the share lookup runs only on the first
        /// request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // A non-empty branded name wins; otherwise the localized label is chosen by IsServo
            // first, then by whether the app is installed.
            string val = GetBrandingSetting("Brand_ProductName");
            if (String.IsNullOrEmpty(val) == false)
            {
                ProductLable.Text = val;
                BrandedVersion = true;
                ProdName = val;
            }
            else
            {
                if (IsServo)
                    ProductLable.Text = LocTri.Text;
                else if (TallanorCloud.IsInstalledApp())
                    ProductLable.Text = LocCen.Text;
                else
                    ProductLable.Text = LocGlaClo.Text;
            }

            // Whichever branch ran above, GetProductName's result overwrites both
            // ProductLable.Text and ProdName.
            ProdName = ProductLable.Text = GetProductName();

            // Before the owner is known the fallback icon path is relative; the owner block below
            // uses an absolute path.
            val = GetBrandingSetting("Brand_DriveIcon");
            if (String.IsNullOrEmpty(val) == false)
                m_DriveIcon = val;
            else
                m_DriveIcon = "../image16/vdrive.png";


            val = GetBrandingSetting("Brand_LoginBgImage");
            if (String.IsNullOrEmpty(val) == false)
                bgImage = val;

            if (!this.Page.IsPostBack)
            {
                string t = Request.Params["t"];
                string s = Request.Params["e"];
                // Both parameters are required; a missing or empty one ends processing with
                // NO_SHARE_TICKET.
                if (String.IsNullOrEmpty(t) == true || String.IsNullOrEmpty(s) == true)
                {
                    ErrorCaseProcess(FAILED_REASON.NO_SHARE_TICKET);
                    return;
                }

                DateTime expireTime;
                Guid ticketFileKey = AccessTicket.GetShareInfoByTicket(t, out expireTime);

                // Guid.Empty from the ticket lookup means the ticket did not resolve to a share.
                if (ticketFileKey == Guid.Empty)
                {
                    ErrorCaseProcess(FAILED_REASON.EMPTY_SHARE_TICKET);
                    return;
                }

                List<PeerShareReceived> listRecv = GladPeerShare.EnumRecivedSharedObjects(s);
                // A null list sets a localized message and uses EMPTY_USER_SESSION, which
                // ErrorCaseProcess does not overwrite; an empty list leaves acl null and ends with
                // SHARE_NOT_IN_ACL.
                if (listRecv == null)
                {
                    ErrorMessage.Text = (string)GetLocalResourceObject("ShareFileOpenFolder_Page_Load_Failed_to_get_share_information");
                    ErrorCaseProcess(FAILED_REASON.EMPTY_USER_SESSION);
                    
                    return;
                }
                PeerShareReceived acl = null;
                // Linear search that takes the first received share whose PkId matches the
                // ticket's key.
                foreach (PeerShareReceived t1 in listRecv)
                {
                    if (t1.PkId != ticketFileKey) continue;
                    acl = t1;
                    break;
                }
                if (acl == null)
                {
                    ErrorCaseProcess(FAILED_REASON.SHARE_NOT_IN_ACL);
                    return;
                }

                LabelName.Text = acl.ShareName;
                // If both names are empty the label shows a single space.
                LabelSenderName.Text = acl.FirstName + " " + acl.LastName;
                LabelSenderEmail.Text = acl.OwnerEmail;

                //store the domainId
                SingleUser owner = GladUserMgr.GetUserObject(acl.OwnerUid);
                // When the owner is not found, SessionDomainId and the second branding pass are
                // skipped, so WebAppIcon keeps its earlier URL.
                if (owner != null)
                {
                    // Set before the branding settings are read again, so those reads run with the
                    // owner's domain in the session.
                    SessionDomainId = owner.DomainId.ToString();

                    val = GetBrandingSetting("Brand_ProductName");
                    if (String.IsNullOrEmpty(val) == false)
                    {
                        ProductLable.Text = val;
                        BrandedVersion = true;
                        ProdName = val;
                    }
                    else
                    {
                        if (IsServo)
                            ProductLable.Text = LocTri.Text;
                        else if (TallanorCloud.IsInstalledApp())
                            ProductLable.Text = LocCen.Text;
                        else
                        {
                            ProductLable.Text = LocGlaClo.Text;
                        }
                    }

                    val = GetBrandingSetting("Brand_DriveIcon");
                    if (String.IsNullOrEmpty(val) == false)
                        m_DriveIcon = val;
                    else
                        m_DriveIcon = "/webui/image16/vdrive.png";

                    val = GetBrandingSetting("Brand_WebAppIcon");

                    if (String.IsNullOrEmpty(val) == false)
                        WebAppIcon.ImageUrl = val;
                    else
                    {
                        if (TallanorCloud.IsInstalledApp())
                        {
                            // For this installed product name the icon replaces the text label,
                            // which is cleared; other installed names hide the icon instead.
                            if (ProductLable.Text == "CentreStack")
                            {
                                WebAppIcon.ImageUrl = "/portal/images/centrestack.png";
                                ProductLable.Text = "";
                            }
                            else
                                WebAppIcon.Visible = false;
                        }
                        else
                            WebAppIcon.ImageUrl = "images/tallanor48.png";
                    }

                    val = GetBrandingSetting("Brand_LoginBgImage");
                    if (String.IsNullOrEmpty(val) == false)
                        bgImage = val;
                }

                // Copied after every icon decision above so the top and main icons match.
                WebAppIcontop.ImageUrl = WebAppIcon.ImageUrl;

                //determine if it supports share download call to share_perm_ex

                DisableShareDownload = ClusterSettings.GetUserBooleabValue(acl.ShareUid, s.ToLower(), false, "share_perm_ex");

                // Folders leave LabelFileFolder and both URIs untouched.
                if (acl.IsDir == true)
                {
                    FileClass = "filefolder";
                }
                else
                {
                    LabelFileFolder.Text = (string)GetLocalResourceObject("ShareFileOpenFolder_Page_Load_File");

                    FileClass = SuffixMap.GetFileClass(acl.PathLocation);

                    m_FileUri = HttpUtility.UrlEncode(acl.PathLocation);
                    // The encoded path becomes the f query value of the download handler link.
                    m_DownloadFileUri = "/storage/download.dn?f=" + HttpUtility.UrlEncode(acl.PathLocation);
                }

                m_IsMobile = IsMobile();
            }
        }


        public void SetDomainCookie(string name, string value)
        {
            LoadBalancer.SetDomainCookie(name, value, Request, Response);
        }

        /// <summary>
        /// Clears both token cookies by writing empty values before showing the failure.
        /// </summary>
        void ErrorCaseProcess(FAILED_REASON reason)
        {
            SetDomainCookie("y-glad-sharetoken", "");
            SetDomainCookie("y-glad-token", "");

            FileBrowser = "CloseWinCancel.htm";

            if (reason != FAILED_REASON.EMPTY_USER_SESSION)
            {
                // The "f" format prints the enum member's name, such as "NO_SHARE_TICKET".
                ErrorMessage.Text = reason.ToString("f");
            }

            LabelName.Text = "";
            LabelSenderName.Text = "";
            LabelSenderEmail.Text = "";
        }
    }
}
