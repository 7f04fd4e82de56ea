namespace WelreTor
{
    public partial class WorkerNode
    {
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.TextBox NodeName;
        protected global::System.Web.UI.WebControls.TextBox ExternalDNS;
        protected global::System.Web.UI.WebControls.TextBox NameSpaceEP;
        protected global::System.Web.UI.WebControls.TextBox PortalEP;
        protected global::System.Web.UI.WebControls.TextBox LocalProxyEP;
        protected global::System.Web.UI.WebControls.TextBox LocalStor;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton3;
    }
}
