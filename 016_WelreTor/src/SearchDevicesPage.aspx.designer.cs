namespace WelreTor
{
    public partial class SearchDevicesPage
    {
        protected global::System.Web.UI.WebControls.Localize LocNotFou;
        protected global::System.Web.UI.WebControls.Localize LocUsrEml;
        protected global::System.Web.UI.WebControls.Localize LocDvcTpe;
        protected global::System.Web.UI.WebControls.Localize LocHstNme;
        protected global::System.Web.UI.WebControls.Localize LocOprStm;
        protected global::System.Web.UI.WebControls.Localize LocCntSfw;
        protected global::System.Web.UI.WebControls.Localize LocSts;
        protected global::System.Web.UI.WebControls.Localize LocSncSts;
        protected global::System.Web.UI.WebControls.Localize LocAcd;
        protected global::System.Web.UI.WebControls.Localize LocRjd;
        protected global::System.Web.UI.WebControls.Localize LocSnc;
        protected global::System.Web.UI.WebControls.Localize LocFld;
        protected global::System.Web.UI.WebControls.Localize LocSncCpd;
        protected global::System.Web.UI.WebControls.Localize LocFldRtvSts;
        protected global::System.Web.UI.WebControls.Localize LocSncTskPnd;
        protected global::System.Web.UI.WebControls.Localize LocSncTskPsd;
        protected global::System.Web.UI.WebControls.Localize LocDvcFnd;
        protected global::System.Web.UI.WebControls.Localize LocAllTenants;
        protected global::System.Web.UI.WebControls.Label ResultCount;
        protected global::System.Web.UI.WebControls.LinkButton exportcsv;
        protected global::System.Web.UI.WebControls.Localize Localize1;
        protected global::System.Web.UI.WebControls.Label ErrorMsg;
        protected global::System.Web.UI.WebControls.DropDownList DdlTenants;
        protected global::System.Web.UI.WebControls.DropDownList Field;
        protected global::System.Web.UI.WebControls.TextBox FileName;
        protected global::System.Web.UI.WebControls.DropDownList ActionName;
        protected global::System.Web.UI.WebControls.DropDownList StatusList;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Localize StrDaysAgo;
        protected global::System.Web.UI.WebControls.Localize StrHoursAgo;
        protected global::System.Web.UI.WebControls.Localize StrMinsAgo;
        protected global::System.Web.UI.WebControls.Localize StrLessMin;
        protected global::System.Web.UI.WebControls.Localize StrNever;
        protected global::System.Web.UI.WebControls.Button AllowBtn;
        protected global::System.Web.UI.WebControls.Button DenyBtn;
        protected global::System.Web.UI.WebControls.HiddenField InstanceId;
        protected global::System.Web.UI.WebControls.HiddenField DeviceId;
        protected global::System.Web.UI.WebControls.Button WipeDevice;
        protected global::System.Web.UI.WebControls.Button DeleteDevice;
        protected global::System.Web.UI.WebControls.Repeater PubsRepeater;
    }
}
