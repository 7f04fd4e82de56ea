namespace WelreTor
{
    public partial class CommitAddTeam
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;

        protected global::System.Web.UI.WebControls.Label InfoMsg;
    }
}
