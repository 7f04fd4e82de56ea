namespace WelreTor.StorageConfig
{
    public partial class Atmos2Update
    {
        protected global::System.Web.UI.WebControls.Label LabelStorage;
        protected global::System.Web.UI.WebControls.Label LabelStorage1;
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.Panel PanelEndPoint;
        protected global::System.Web.UI.WebControls.TextBox TextBoxEndPoint;
        protected global::System.Web.UI.WebControls.Label LabelAccessKey;
        protected global::System.Web.UI.WebControls.TextBox TxtSubtenant;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.TextBox TxtUID;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected global::System.Web.UI.WebControls.Label LabelSecret;
        protected global::System.Web.UI.WebControls.TextBox TxtSecretKey;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Button BtnTestConnection;
        protected global::System.Web.UI.WebControls.HiddenField HiddenFieldGoodConnection;
        protected global::System.Web.UI.WebControls.Panel PanelPickBucket;
        protected global::System.Web.UI.WebControls.Label LabelServiceInfo;
        protected global::System.Web.UI.WebControls.Label LabelFullTokenId;
        protected global::System.Web.UI.WebControls.Panel PanelCreateBucket;
        protected global::System.Web.UI.WebControls.Panel PanelPickFolder;
        protected global::System.Web.UI.WebControls.Panel PanelFolderDropDown;
        protected global::System.Web.UI.WebControls.DropDownList DropDownListFolder;
        protected global::System.Web.UI.WebControls.LinkButton LinkButtonNext;
        protected global::System.Web.UI.WebControls.Image ImageStorage;
    }
}
