namespace WelreTor.StorageConfig
{
    public partial class GoogleUpdate
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.TextBox TxtAccessKey;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.TextBox TxtSecretKey;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Button BtnTestConnection;
        protected global::System.Web.UI.WebControls.HiddenField HiddenFieldGoodConnection;
        protected global::System.Web.UI.WebControls.Panel PanelPickBucket;
        protected global::System.Web.UI.WebControls.Label LabelOldBucket;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListBuckets;
        protected global::System.Web.UI.WebControls.Panel PanelCreateBucket;
        protected global::System.Web.UI.WebControls.TextBox TxtNewBucket;
        protected global::System.Web.UI.WebControls.Button BtnCreateBucket;
        protected global::System.Web.UI.WebControls.Panel PanelPickFolder;
        protected global::System.Web.UI.WebControls.Panel PanelFolderDropDown;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListFolder;
        protected global::System.Web.UI.WebControls.Button ButtonFinish;
    }
}
