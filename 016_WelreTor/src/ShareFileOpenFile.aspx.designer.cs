namespace WelreTor
{

    public partial class ShareFileOpenFile
    {
        protected global::System.Web.UI.WebControls.Localize LocGlaClo;

        protected global::System.Web.UI.WebControls.Localize LocTri;

        protected global::System.Web.UI.WebControls.Localize LocCen;

        protected global::System.Web.UI.WebControls.Localize Localize1;

        protected global::System.Web.UI.WebControls.Label LabelFileFolder;

        protected global::System.Web.UI.WebControls.Localize Localize2;

        protected global::System.Web.UI.WebControls.Label ErrorMessage;

        protected global::System.Web.UI.WebControls.Image WebAppIcontop;

        protected global::System.Web.UI.WebControls.Localize Localize4;

        protected global::System.Web.UI.WebControls.Localize str_download;

        protected global::System.Web.UI.WebControls.Image WebAppIcon;

        protected global::System.Web.UI.WebControls.Label ProductLable;

        protected global::System.Web.UI.WebControls.Label LabelName;

        protected global::System.Web.UI.WebControls.Localize Localize3;

        protected global::System.Web.UI.WebControls.Label LabelSenderName;

        protected global::System.Web.UI.WebControls.Label LabelSenderEmail;
    }
}
