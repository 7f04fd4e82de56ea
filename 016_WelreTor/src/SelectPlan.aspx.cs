/*
 * Builds a plan-selection page that prices a monthly or yearly subscription from a user-count tier
 * plus either a bundled storage tier or a separately billed storage provider, and saves the
 * choices in page properties for later checkout pages. initPageParams reads the query string and
 * settings, and Page_Load fills the user, storage-tier and provider drop-downs on a first request
 * and relabels the user tiers on postbacks. Most control events end in SetPlanInfo, directly or
 * through SetStorageType, which recomputes the price text, cart lines and recurring amount from
 * the current control state. LinkButton1_Click recomputes once more, then redirects to a provider
 * setup page or to account creation.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.ServiceModel;
using System.Collections.Generic;

using System.Drawing.Imaging;
using VelteZo;

using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;


namespace WelreTor
{
    public partial class SelectPlan : BasePage
    {
        /// <summary>
        /// Unit suffixes and the currency prefix that SetPlanInfo joins around the computed price,
        /// as in prefix + amount + "/" + month or year text.
        /// </summary>
        protected Localize LocMon;
        protected Localize LocYea;
        protected Localize LocUS;

        protected Localize LocSelACloStoSerPro;
        protected Localize LocTheSelAStoPla;
        protected Localize LocIsEmp;
        protected Localize LocGlaCloSto;
        protected Localize LocUseMyOwnStoAccSepBilDir;

        /// <summary>
        /// The first text takes a [$COMPANY] placeholder, filled with the selected provider name in
        /// UpdateCheckItFreeLabel; the second is used as is.
        /// </summary>
        protected Localize LocTryItFreFor30DayCOMMay;
        protected Localize LocTryItFreFor30Day10GB;

        /// <summary>
        /// Drop-down templates with [$NUM] and [$QUANT] placeholders: LocNUMIncUSQUA labels storage
        /// tiers and LocNUMUseUSQUA labels user tiers.
        /// </summary>
        protected Localize LocNUMIncUSQUA;
        protected Localize LocNUMUseUSQUA;

        protected Localize LocBySigUpForGlaCloYouAgr;
        protected Localize LocTer;
        protected Localize LocPriPol;

        protected Localize LocTheAreNoOblOrComAndWe;

        protected Button Button1;
        protected Label ErrorMsg;

        protected DropDownList UserPlan;

        protected Label LabelCloudStorage;
        protected RadioButton UseVelteZo;
        protected RadioButton PluginMyOwn;
        protected DropDownList StoragePlan;
        protected DropDownList StorageType;
        protected Label OverageStorage;


        protected CheckBox CheckBoxFreeTry;

        protected CheckBox AutoUpgrade;
        protected CheckBox Yearly;

        protected Label PriceInfo;

        protected LinkButton LinkButton1;

        /// <summary>
        /// Monthly price of the 2-user tier, 12.99 when PluginMyOwn is checked and 9.99 otherwise;
        /// the S*U properties below follow the same pattern for 5 to 200 users, so tier labels and
        /// totals change with the storage choice.
        /// </summary>
        double S2U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 12.99;
                else
                    return 9.99;
            }
        }
        double S5U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 25.99;
                else
                    return 19.99;
            }
        }
        double S10U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 45.99;
                else
                    return 34.99;
            }
        }
        double S20U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 84.99;
                else
                    return 64.99;
            }
        }
        double S50U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 195.99;
                else
                    return 149.99;
            }
        }
        double S100U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 299.99;
                else
                    return 249.99;
            }
        }
        double S200U
        {
            get
            {
                if (this.PluginMyOwn.Checked)
                    return 329.99;
                else
                    return 299.99;
            }
        }

        /// <summary>
        /// Reads request data into page state and must run before the drop-downs are filled, since
        /// it can redirect to SSL and sets DisplayMode, ProductType and the cart description.
        /// </summary>
        private void initPageParams()
        {
            // An ad source is only overwritten by a non-empty src value, so an earlier value
            // survives requests without one.
            if (!string.IsNullOrEmpty(this.Request.Params["src"]))
            {
                this.PageAdSource = this.Request.Params["src"];
            }

            // Any non-empty DisableSSL setting skips the SSL check; when RedirectToSsl reports a
            // redirect, nothing else in this method runs.
            if (string.IsNullOrEmpty(VelteZo.Utils.GetTallanorSetting("DisableSSL")))
            {
                bool bNeedRedirect = this.RedirectToSsl();
                if (bNeedRedirect)
                    return;
            }

            this.CartMainProductDesc = "Tallanor Cloud";
            this.CommitPage = "CommitRegister.aspx";


            string product = this.Request.QueryString["product"];

            string displaymode = this.Request.QueryString["mode"];
            // The mode match ignores case, so "Compact" also selects compact; any other value
            // keeps the existing DisplayMode, defaulting to "normal" only when it is empty.
            if (!string.IsNullOrEmpty(displaymode) && string.Compare(displaymode, "compact", true) == 0)
            {
                this.DisplayMode = "compact";
            }
            else
            {
                if (string.IsNullOrEmpty(this.DisplayMode))
                    this.DisplayMode = "normal";
            }

            // The master page gets the same mode only when it is a SiteMaster; another master type
            // is left alone.
            SiteMaster master = this.Master as SiteMaster;
            if (master != null)
            {
                master.DisplayMode = this.DisplayMode;
            }

            // With no product parameter, a stored "GCD" type is reset and an empty type becomes
            // "GCLOUD", while any other stored type is kept.
            if (string.IsNullOrEmpty(product))
            {
                if (this.ProductType == "GCD")
                {
                    this.ProductType = "";
                }
                if (string.IsNullOrEmpty(this.ProductType))
                    this.ProductType = "GCLOUD";
            }
            else
            {
                // Product names match without case; "GCDPRO" maps to the "GCD" type, and unknown
                // names fall back to "GCLOUD" with the default cart description.
                if (string.Compare(product, "CAFS", true) == 0)
                {
                    this.ProductType = "CAFS";
                    this.CartMainProductDesc = "Tallanor Cloud Service for Tallanor Cloud Server";
                }
                else if (string.Compare(product, "GCDPRO", true) == 0)
                {
                    this.ProductType = "GCD";
                    this.CartMainProductDesc = "Tallanor Cloud Desktop";
                }
                else
                    this.ProductType = "GCLOUD";
            }
        }

        /// <summary>
        /// On a first request this runs initPageParams, fills the three lists, sets the storage
        /// mode and prices the default selection; on postbacks it only refreshes the user-tier
        /// labels and returns.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            this.PageGCDProEntry = false;
            this.ConfigEntry = "new";

            //Redirect user to new Tallanor Cloud Plans
            Response.Redirect("GcloudPlan.aspx");

            if (this.Page.IsPostBack)
            {
                // Item texts are rebuilt because their prices depend on PluginMyOwn, which may
                // have changed; this step expects all seven tiers whenever the list is non-empty.
                if (this.UserPlan.Items.Count > 0)
                {
                    this.UserPlan.Items[0].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "2").Replace("[$QUANT]", this.S2U.ToString());
                    this.UserPlan.Items[1].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "5").Replace("[$QUANT]", this.S5U.ToString());
                    this.UserPlan.Items[2].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "10").Replace("[$QUANT]", this.S10U.ToString());
                    this.UserPlan.Items[3].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "20").Replace("[$QUANT]", this.S20U.ToString());
                    this.UserPlan.Items[4].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "50").Replace("[$QUANT]", this.S50U.ToString());
                    this.UserPlan.Items[5].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "100").Replace("[$QUANT]", this.S100U.ToString());
                    this.UserPlan.Items[6].Text = this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "200").Replace("[$QUANT]", this.S200U.ToString());
                }

                return;
            }

            this.initPageParams();

            this.SessionSawSelectPlanFirst = true; // Once get here it is fine to trust and reload

            // The seven tiers are added in an order that SetPlanInfo's switch relies on: index 0
            // is 2 users, and index 6 is 200 users.
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "2").Replace("[$QUANT]", this.S2U.ToString()));
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "5").Replace("[$QUANT]", this.S5U.ToString()));
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "10").Replace("[$QUANT]", this.S10U.ToString()));
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "20").Replace("[$QUANT]", this.S20U.ToString()));
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "50").Replace("[$QUANT]", this.S50U.ToString()));
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "100").Replace("[$QUANT]", this.S100U.ToString()));
            this.UserPlan.Items.Add(this.LocNUMUseUSQUA.Text.Replace("[$NUM]", "200").Replace("[$QUANT]", this.S200U.ToString()));


            this.UserPlan.SelectedIndex = 0;

            // Storage tiers hold 10, 50, 200 and 500 units; the add-on prices here must match the
            // amounts SetPlanInfo adds for indexes 1 to 3, and index 0 is free.
            this.StoragePlan.Items.Add(this.LocNUMIncUSQUA.Text.Replace("[$NUM]", "10").Replace("[$QUANT]", "0.00"));
            this.StoragePlan.Items.Add(this.LocNUMIncUSQUA.Text.Replace("[$NUM]", "50").Replace("[$QUANT]", (14.99).ToString()));
            this.StoragePlan.Items.Add(this.LocNUMIncUSQUA.Text.Replace("[$NUM]", "200").Replace("[$QUANT]", (59.99).ToString()));
            this.StoragePlan.Items.Add(this.LocNUMIncUSQUA.Text.Replace("[$NUM]", "500").Replace("[$QUANT]", (149.99).ToString()));

            this.StoragePlan.SelectedIndex = 0;

            // Each provider item pairs a display name with an id; SetPlanInfo copies both into
            // PageStorageProvider and PageStorageProviderId when the user brings their own
            // storage.
            this.StorageType.Items.Add(new ListItem("Google Cloud Storage", "GSD"));
            this.StorageType.Items.Add(new ListItem("Amazon S3", "S3"));
            this.StorageType.Items.Add(new ListItem("Amazon S3 (GovCloud)", "GOVCLOUD"));
            this.StorageType.Items.Add(new ListItem("Amazon S3 Compatible", "S3CLONE"));
            this.StorageType.Items.Add(new ListItem("Rackspace Cloud Files US", "OPENSTACK_RACK_US"));
            this.StorageType.Items.Add(new ListItem("Rackspace Cloud Files UK", "OPENSTACK_RACK_UK"));
            this.StorageType.Items.Add(new ListItem("Internap XipCloud", "OPENSTACK_INAP"));
            this.StorageType.Items.Add(new ListItem("Open Stack", "OPENSTACK"));
            this.StorageType.Items.Add(new ListItem("Open Stack (KeyStone 2.0/3.0)", "KEYSTONE"));
            
            if (!string.IsNullOrEmpty(VelteZo.Utils.GetTallanorSetting("ShowHPCloud")))
            {
            }
        
            if (!string.IsNullOrEmpty(VelteZo.Utils.GetTallanorSetting("ShowShareFile")))
            {
            }

            this.StorageType.Items.Add(new ListItem("Microsoft Azure Blob", "AZURE"));
            this.StorageType.Items.Add(new ListItem("EMC Atmos 2.x", "ATMOS2"));
            this.StorageType.Items.Add(new ListItem("HPCloud Storage", "HPCLOUD2"));
            this.StorageType.Items.Add(new ListItem("Google Drive", "GOOGDRIVE"));

            this.StorageType.Items.Add(new ListItem("IBM SmartCloud Object Storage", "IBMSMARTCLOUD"));
            this.StorageType.Items.Add(new ListItem("Microsoft OneDrive", "SKYDRIVE"));

            this.StorageType.SelectedIndex = 0;

            // A saved bring-your-own-storage choice checks PluginMyOwn again, so the prices and
            // visible controls match the earlier selection.
            if (this.PageBYOC == true)
            {
                this.PluginMyOwn.Checked = true;

                this.StorageType.SelectedItem.Value = this.PageStorageProviderId;
            }
            else
                this.PluginMyOwn.Checked = false;

            // SetStorageType also calls SetPlanInfo, so this call shows the right controls and
            // prices the default plan; the call that follows repeats the pricing.
            this.SetStorageType();

            this.SetPlanInfo();
        }

        protected void UserPlan_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetPlanInfo();
        }
        /// <summary>
        /// Any paid storage tier clears the free-trial box, after the price has already been
        /// recomputed.
        /// </summary>
        protected void StoragePlan_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.SetPlanInfo();
            if (this.StoragePlan.SelectedIndex != 0)
            {
                CheckBoxFreeTry.Checked = false;
            }
        }

        /// <summary>
        /// The free-trial text names the selected provider only in bring-your-own mode; otherwise
        /// it uses the fixed bundled-storage text, and a leading space separates it from the
        /// checkbox.
        /// </summary>
        private void UpdateCheckItFreeLabel()
        {
            if (!this.PluginMyOwn.Checked)
            {
                this.CheckBoxFreeTry.Text = " " + this.LocTryItFreFor30Day10GB.Text;
            }
            else
            {
                this.CheckBoxFreeTry.Text = " " + this.LocTryItFreFor30DayCOMMay.Text.Replace("[$COMPANY]", this.StorageType.SelectedItem.Text);
            }
        }
        /// <summary>
        /// Totals the user-tier price and, for bundled storage, the storage add-on, then writes the
        /// result into the price label, cart fields and recurring values. For example, 5 users at
        /// 19.99 plus the 50-unit tier at 14.99 gives 34.98 per month.
        /// </summary>
        private void SetPlanInfo()
        {
            double priceinfo = 0.0;

            // A selected index outside 0 to 6 adds nothing and leaves PageUserPlan unchanged.
            switch (this.UserPlan.SelectedIndex)
            {
                case 0:
                    priceinfo += this.S2U;
                    this.PageUserPlan = "2";
                    break;
                case 1:
                    priceinfo += this.S5U;
                    this.PageUserPlan = "5";
                    break;
                case 2:
                    priceinfo += this.S10U;
                    this.PageUserPlan = "10";
                    break;
                case 3:
                    priceinfo += this.S20U;
                    this.PageUserPlan = "20";
                    break;
                case 4:
                    priceinfo += this.S50U;
                    this.PageUserPlan = "50";
                    break;
                case 5:
                    priceinfo += this.S100U;
                    this.PageUserPlan = "100";
                    break;
                case 6:
                    priceinfo += this.S200U;
                    this.PageUserPlan = "200";
                    break;
            }

            //Cart
            this.CartProdLine1_UserPlan = this.UserPlan.SelectedItem.Text;

            // Storage is charged only for bundled storage; in bring-your-own mode the provider is
            // billed separately, so only the provider name and id are recorded.
            if (!this.PluginMyOwn.Checked)
            {
                switch (this.StoragePlan.SelectedIndex)
                {
                    case 0:
                        this.PageStoragePlan = "10";
                        break;
                    case 1:
                        priceinfo += 14.99;
                        this.PageStoragePlan = "50";
                        break;
                    case 2:
                        priceinfo += 59.99;
                        this.PageStoragePlan = "200";
                        break;
                    case 3:
                        priceinfo += 149.99;
                        this.PageStoragePlan = "500";
                        break;
                }

                this.CartProdLine2_StoragePlan = this.StoragePlan.Text;
                // Bundled storage always records the fixed "GLADSTOR" id, replacing any provider
                // id from an earlier bring-your-own choice.
                this.PageStorageProvider = this.LocGlaCloSto.Text;
                this.PageStorageProviderId = "GLADSTOR";
            }
            else
            {
                this.CartProdLine2_StoragePlan = this.LocUseMyOwnStoAccSepBilDir.Text;
                this.PageStorageProvider = this.StorageType.SelectedItem.Text;
                this.PageStorageProviderId = this.StorageType.SelectedItem.Value;
            }


            this.PriceInfo.Text = this.LocUS.Text;

            if (this.Yearly.Checked == true)
            {
                this.RecurringPeriod = "YEAR";

                // Yearly pricing is twelve months at 10% off, cut down to whole cents. For
                // example, 9.99 gives 9.99 * 0.9 * 12 = 107.892, then 10789 cents, shown as
                // 107.89.
                priceinfo = (int)(priceinfo * 0.9 * 12 * 100) / 100.0;
                this.PriceInfo.Text += priceinfo;
                this.PriceInfo.Text += "/" + this.LocYea.Text;

            }
            else
            {
                this.RecurringPeriod = "MONT";

                this.PriceInfo.Text += priceinfo;
                this.PriceInfo.Text += "/" + this.LocMon.Text;
            }

            // RecurringAmount holds the same number shown in the label, so for a yearly plan it is
            // the yearly total and not a monthly amount.
            this.RecurringAmount = priceinfo.ToString();

            this.CartTotalPriceDesc = this.PriceInfo.Text;


            // The checkbox states are copied into page properties here, so later pages see the
            // selection as it stood at the last recompute.
            this.PageTryItFree = this.CheckBoxFreeTry.Checked;
            this.PageBYOC = this.PluginMyOwn.Checked;
            this.PageStorageReady = false;
            this.PageStorageProvider = this.PageStorageProvider;

            this.UpdateCheckItFreeLabel();
            this.PageAutoUpgrade = this.AutoUpgrade.Checked;
        }

        /// <summary>
        /// The price is recomputed before the free-trial box is cleared, because a yearly plan
        /// excludes the free trial.
        /// </summary>
        protected void Yearly_CheckedChanged(object sender, EventArgs e)
        {
            this.SetPlanInfo();
            if (this.Yearly.Checked == true)
            {
                this.CheckBoxFreeTry.Checked = false;
            }
        }

        /// <summary>
        /// Shows the provider list in bring-your-own mode, or the storage tiers and overage label
        /// otherwise, clearing any earlier display value first. It then reprices, because both the
        /// user-tier prices and the storage charge depend on this mode.
        /// </summary>
        protected void SetStorageType()
        {
            this.StoragePlan.Style.Remove("display");
            this.StorageType.Style.Remove("display");
            this.OverageStorage.Style.Remove("display");

            if (this.PluginMyOwn.Checked)
            {
                this.StoragePlan.Style.Add("display", "none");
                this.StorageType.Style.Add("display", "block");
                this.OverageStorage.Style.Add("display", "none");
                this.LabelCloudStorage.Text = this.LocSelACloStoSerPro.Text;
            }
            else
            {
                this.StoragePlan.Style.Add("display", "block");
                this.OverageStorage.Style.Add("display", "block");
                this.StorageType.Style.Add("display", "none");
                this.LabelCloudStorage.Text = this.LocTheSelAStoPla.Text;
            }

            SetPlanInfo();
        }

        /// <summary>
        /// Recomputes first so that PageBYOC and PageStorageProviderId reflect the current controls
        /// before deciding where to go.
        /// </summary>
        protected void LinkButton1_Click(object sender, EventArgs e)
        {
            this.SetPlanInfo();

            if (this.PageBYOC == true)
            {
                // The setup page comes from a setting keyed by provider id, for example
                // "BYOC_S3_SetupPage" for Amazon S3; if that setting is empty, the key name is
                // shown as an error and the user stays on the page.
                string setupPage1 = VelteZo.Utils.GetTallanorSetting("BYOC_" + this.PageStorageProviderId + "_SetupPage");
                if (string.IsNullOrEmpty(setupPage1))
                {
                    this.ErrorMsg.Text = "BYOC_" + this.PageStorageProviderId + "_SetupPage " + this.LocIsEmp.Text;
                }
                else
                {
                    this.PageGCDProEntry = false;
                    this.Response.Redirect(setupPage1);
                }
            }
            else
            {
                // Bundled-storage plans go straight to account creation, marking that this page
                // was seen first.
                this.SessionSawSelectPlanFirst = true;
                this.Response.Redirect("CreateAccount.aspx");
            }
        }

        /// <summary>
        /// Checking the free trial forces the free 10-unit storage tier and monthly billing, then
        /// reprices; unchecking it changes nothing else.
        /// </summary>
        protected void CheckBoxFreeTry_CheckedChanged(object sender, EventArgs e)
        {
            if (this.CheckBoxFreeTry.Checked == true)
            {
                this.StoragePlan.SelectedIndex = 0;
                this.Yearly.Checked = false;

                this.SetPlanInfo();
            }
        }
        /// <summary>
        /// A new provider changes only the provider name in the free-trial text; prices and page
        /// properties stay as they were until the next recompute.
        /// </summary>
        protected void StorageType_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateCheckItFreeLabel();
        }
        /// <summary>
        /// Both radio buttons lead to the same mode switch, which reads PluginMyOwn to decide which
        /// controls to show.
        /// </summary>
        protected void UseVelteZo_CheckedChanged(object sender, EventArgs e)
        {
            SetStorageType();
        }
        protected void PluginMyOwn_CheckedChanged(object sender, EventArgs e)
        {
            SetStorageType();
        }
    }
}
