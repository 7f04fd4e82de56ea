namespace WelreTor
{
    public partial class StorageMgr
    {
        protected global::System.Web.UI.WebControls.Label PubFolderCount;
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton1;
        protected global::System.Web.UI.WebControls.LinkButton AttachLocalStorage;
        protected global::System.Web.UI.WebControls.LinkButton AllPubs;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton2;
        protected global::System.Web.UI.WebControls.Button SetSubUserStorage;
        protected global::System.Web.UI.WebControls.HiddenField StorageName;
        protected global::System.Web.UI.WebControls.Repeater PubsRepeater;
    }
}
