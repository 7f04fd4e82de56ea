namespace WelreTor
{
    public partial class GroupPolicyPage
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.Panel Attach;
        protected global::System.Web.UI.WebControls.CheckBox AllowAttach;
        protected global::System.Web.UI.WebControls.CheckBox DisableVersion;
        protected global::System.Web.UI.WebControls.CheckBox DisableUserList;
        protected global::System.Web.UI.WebControls.CheckBox DisableHomeDirShare;
        protected global::System.Web.UI.WebControls.CheckBox ShareMustLogin;
        protected global::System.Web.UI.WebControls.CheckBox RemoveTeamFolderSuffix;
        protected global::System.Web.UI.WebControls.CheckBox AllowGoogleAppLogin;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox ShareDomainWhiteList;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox NoGuestDomainList;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton3;
        protected global::System.Web.UI.WebControls.CheckBox EnableDistributedLocking;
        protected global::System.Web.UI.WebControls.CheckBox ForceLock;
        protected global::System.Web.UI.WebControls.CheckBox DelaySync;
        protected global::System.Web.UI.WebControls.TextBox LockProcess;
        protected global::System.Web.UI.WebControls.CheckBox DisableAttach;
        protected global::System.Web.UI.WebControls.CheckBox DisableFolderDownload;
        protected global::System.Web.UI.WebControls.CheckBox NoSharesFolder;
        protected global::System.Web.UI.WebControls.CheckBox AddShortCutToDocuments;
        protected global::System.Web.UI.WebControls.CheckBox DisableDDHandler;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox DropExcludeList;
        protected global::System.Web.UI.WebControls.TextBox LocalOnlyList;
        protected global::System.Web.UI.WebControls.TextBox LocalOnlyExtList;
        protected global::System.Web.UI.WebControls.CheckBox ShowExplorerBar;
        protected global::System.Web.UI.WebControls.TextBox VersionCount;
        protected global::System.Web.UI.WebControls.TextBox TrashDays;
        protected global::System.Web.UI.WebControls.TextBox DefaultHomeSize;
        protected global::System.Web.UI.WebControls.CheckBox CreateDefaultDir;
        protected global::System.Web.UI.WebControls.CheckBox VisibleHomeDir;
        protected global::System.Web.UI.WebControls.CheckBox EnforcePasswordPolicy;
        protected global::System.Web.UI.WebControls.Panel PwdPolicyPanel;
        protected global::System.Web.UI.WebControls.TextBox PasswordLength;
        protected global::System.Web.UI.WebControls.CheckBox MustHaveUpperCase;
        protected global::System.Web.UI.WebControls.CheckBox MustHaveLowerCase;
        protected global::System.Web.UI.WebControls.CheckBox MustHaveNumer;
        protected global::System.Web.UI.WebControls.CheckBox MustHaveNonalphanumeric;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton1;
        protected global::System.Web.UI.WebControls.Button ApplylNow;
        protected global::System.Web.UI.WebControls.Button CancelAChange;
    }
}
