namespace WelreTor
{
    public partial class CommitRegister
    {
        protected global::System.Web.UI.WebControls.Localize LocConID;
        protected global::System.Web.UI.WebControls.Localize LocUseCou;
        protected global::System.Web.UI.WebControls.Localize LocBriYouStoAcc;
        protected global::System.Web.UI.WebControls.Localize LocStoPla;
        protected global::System.Web.UI.WebControls.Localize LocRecAmo;
        protected global::System.Web.UI.WebControls.Localize LocSelPre;
        protected global::System.Web.UI.WebControls.Localize LocQuaForUpg;
        protected global::System.Web.UI.WebControls.Localize LocAca;
        protected global::System.Web.UI.WebControls.Localize LocIntSerErrFinAcc;
        protected global::System.Web.UI.WebControls.Localize LocIntSerErrCreStoSpa;
        protected global::System.Web.UI.WebControls.Localize LocIntSerErrIniAcc;
        protected global::System.Web.UI.WebControls.Localize LocIntSerErr;
        protected global::System.Web.UI.WebControls.Label InfoMsg;
    }
}
