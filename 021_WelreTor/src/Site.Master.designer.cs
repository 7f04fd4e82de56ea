namespace WelreTor
{
    public partial class SiteMaster
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeadContent;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder CreateTitle;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder StepIndicator;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;

        protected global::System.Web.UI.WebControls.HyperLink HomeLink;

        protected global::System.Web.UI.WebControls.HyperLink ContactLink;

        protected global::System.Web.UI.WebControls.HyperLink TermLink;

        protected global::System.Web.UI.WebControls.HyperLink PrivacyLink;
    }
}
