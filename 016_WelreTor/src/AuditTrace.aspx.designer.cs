namespace WelreTor
{
    public partial class AuditTrace
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;

        protected global::System.Web.UI.WebControls.Repeater CommentsReapter;

        protected global::System.Web.UI.WebControls.TextBox NewComments;
    }
}
