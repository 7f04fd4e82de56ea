namespace WelreTor
{
    public partial class CloseAccount
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;

        protected global::System.Web.UI.WebControls.TextBox Feedback;

        protected global::System.Web.UI.WebControls.Button AddUserAclNow;

        protected global::System.Web.UI.WebControls.Button CancelChange;
    }
}
