namespace WelreTor.StorageConfig
{
    public partial class KeyStoneUpdate
    {
        protected global::System.Web.UI.WebControls.Label LabelStorage;
        protected global::System.Web.UI.WebControls.Label LabelStorage1;
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.Panel PanelEndPoint;
        protected global::System.Web.UI.WebControls.TextBox TextBoxEndPoint;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::System.Web.UI.WebControls.TextBox TxtRegion;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected global::System.Web.UI.WebControls.Label LabelAccessKey;
        protected global::System.Web.UI.WebControls.TextBox TxtAccessKey;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonTName;
        protected global::System.Web.UI.WebControls.RadioButton RadioButtonTID;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox TxtUsername;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.Label LabelSecret;
        protected global::System.Web.UI.WebControls.TextBox TxtSecretKey;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Button BtnTestConnection;
        protected global::System.Web.UI.WebControls.HiddenField HiddenFieldGoodConnection;
        protected global::System.Web.UI.WebControls.Panel PanelPickBucket;
        protected global::System.Web.UI.WebControls.Label LabelExpire;
        protected global::System.Web.UI.WebControls.Label LabelStorageUrl;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListBuckets;
        protected global::System.Web.UI.WebControls.Panel PanelCreateBucket;
        protected global::System.Web.UI.WebControls.TextBox TxtNewBucket;
        protected global::System.Web.UI.WebControls.Button BtnCreateBucket;
        protected global::System.Web.UI.WebControls.Panel PanelPickFolder;
        protected global::System.Web.UI.WebControls.Panel PanelFolderDropDown;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListFolder;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonNext;
        protected global::System.Web.UI.WebControls.Image ImageStorage;
    }
}
