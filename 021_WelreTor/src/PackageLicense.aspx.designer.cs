namespace WelreTor
{
    public partial class PackageLicense
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;

        protected global::System.Web.UI.WebControls.Label LabelInformation;

        protected global::System.Web.UI.WebControls.TextBox Company;

        protected global::System.Web.UI.WebControls.TextBox TextBoxEmail;

        protected global::System.Web.UI.WebControls.Label SetUserCount;

        protected global::System.Web.UI.WebControls.TextBox MoreCount;

        protected global::System.Web.UI.WebControls.Label LabelUsed;

        protected global::System.Web.UI.WebControls.TextBox TextBoxStorageLine;

        protected global::System.Web.UI.WebControls.Panel PanelLicenseInfo;

        protected global::System.Web.UI.WebControls.Label TextBoxCreateTime;

        protected global::System.Web.UI.WebControls.Label TextBoxGrantTime;

        protected global::System.Web.UI.WebControls.Label TextBoxExpireTime;

        protected global::System.Web.UI.WebControls.Label TextBoxLicense;

        protected global::System.Web.UI.WebControls.Button ButtonGenerate;

        protected global::System.Web.UI.WebControls.LinkButton LinkButtonImport;

        protected global::System.Web.UI.WebControls.LinkButton LinkButton1;

        protected global::System.Web.UI.WebControls.TextBox LRF;
    }
}
