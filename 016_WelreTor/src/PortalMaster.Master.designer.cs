namespace WelreTor
{
    public partial class PortalMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadContent;

        protected global::System.Web.UI.WebControls.Image LogoImage;

        protected global::System.Web.UI.WebControls.Image BadgeImage;

        protected global::System.Web.UI.WebControls.Label ProductLable;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder StepIndicator;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;

        protected global::System.Web.UI.WebControls.HyperLink HomeLink;

        protected global::System.Web.UI.WebControls.HyperLink ContactLink;

        protected global::System.Web.UI.WebControls.HyperLink TermLink;

        protected global::System.Web.UI.WebControls.HyperLink PrivacyLink;
    }
}
