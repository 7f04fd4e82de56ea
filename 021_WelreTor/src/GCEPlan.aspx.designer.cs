namespace WelreTor
{
    public partial class GCEPlan
    {
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label MinimalUserCount;
        protected global::System.Web.UI.WebControls.TextBox UserCount;
        protected global::System.Web.UI.WebControls.CheckBox CheckBox1;
        protected global::System.Web.UI.WebControls.CheckBox Support;
        protected global::System.Web.UI.WebControls.Label UserPricePlan;
        protected global::System.Web.UI.WebControls.Label SuppportPlan;
        protected global::System.Web.UI.WebControls.Panel PanelErr2;
        protected global::System.Web.UI.WebControls.Image ImageIdea;
        protected global::System.Web.UI.WebControls.Label ErrorMsg2;
        protected global::System.Web.UI.WebControls.CheckBox CheckBoxTerm;
        protected global::System.Web.UI.WebControls.LinkButton LinkButton3;
    }
}
