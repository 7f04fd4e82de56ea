namespace WelreTor
{
    public partial class BrandingMgrPage
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.Label DnsPrefix;
        protected global::System.Web.UI.WebControls.TextBox DnsSubDomain;
        protected global::System.Web.UI.WebControls.Label DnsDomain;
        protected global::System.Web.UI.WebControls.TextBox ProductName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox ApplicationIconUrl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.TextBox DriveIconUrl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.TextBox LogoImage;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator5;
        protected global::System.Web.UI.WebControls.TextBox LoginLeftPage;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator6;
        protected global::System.Web.UI.WebControls.TextBox AboutUsUrl;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator7;
        protected global::System.Web.UI.WebControls.TextBox WelcomeAdmin;
        protected global::System.Web.UI.WebControls.TextBox WelcomeSubUser;
        protected global::System.Web.UI.WebControls.TextBox WelcomeShare;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton3;
        protected global::System.Web.UI.WebControls.HiddenField BrandingObjectId;
        protected global::System.Web.UI.WebControls.HiddenField BrandingCluster;
    }
}
