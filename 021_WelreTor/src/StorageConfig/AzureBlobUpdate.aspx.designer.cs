namespace WelreTor.StorageConfig
{
    public partial class AzureBlobUpdate
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.TextBox TxtAccessKey;
        protected global::System.Web.UI.WebControls.TextBox TxtSecretKey;
        protected global::System.Web.UI.WebControls.HiddenField HiddenFieldGoodConnection;
        protected global::System.Web.UI.WebControls.Panel PanelPickBucket;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListBuckets;
        protected global::System.Web.UI.WebControls.Label LabelOldBucket;
        protected global::System.Web.UI.WebControls.Panel PanelCreateBucket;
        protected global::System.Web.UI.WebControls.TextBox TxtNewBucket;
        protected global::System.Web.UI.WebControls.Panel PanelPickFolder;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListFolder;
    }
}
