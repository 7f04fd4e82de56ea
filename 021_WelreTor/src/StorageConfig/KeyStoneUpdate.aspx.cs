/*
 * Edits the stored settings of an existing OpenStack-style storage account. On first load it fills
 * the form from PageGSD, and on Finish it passes a descriptor built from that state and the form
 * to SaveGSD. Every server call builds a new ConnectionEx from the endpoint, region, tenant,
 * username and secret boxes through GetOpenStackConnection, so nothing about the connection is
 * kept between requests. The tenant radio buttons and the access key box map to one prefixed
 * AccessKeyId string, which Page_Load splits apart and GetTenantIdName rebuilds. A hidden field
 * marks a successful test and controls the container panel, and the query string value f picks the
 * provider's captions and image.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Data.SqlClient;

using System.Diagnostics;
using user;

using VelteZo;
using Rackspace.CloudFiles;
using Rackspace.CloudFiles.Utils;
using Rackspace.CloudFiles.Domain;

namespace WelreTor.StorageConfig
{
    public partial class KeyStoneUpdate : UpdateBasePage
    {
        /// <summary>
        /// Wraps the error label directly; Page_Load blanks it before any click handler runs, so a
        /// message lasts for one response.
        /// </summary>
        private String errmsg
        {
            get
            {
                return ErrorMsg.Text;
            }
            set
            {
                ErrorMsg.Text = value;
            }
        }

        /// <summary>
        /// Builds the stored tenant key by putting the kind chosen with the radio buttons in front
        /// of the trimmed access key. With the name button checked, "acme" becomes
        /// "tenantName::acme"; otherwise it becomes "tenantID::acme".
        /// </summary>
        private String GetTenantIdName()
        {
            String tenantIdName = null;

            if (this.RadioButtonTName.Checked)
            {
                tenantIdName = "tenantName::" + this.TxtAccessKey.Text.Trim();
            } 
            else
            { 
                tenantIdName = "tenantID::" + this.TxtAccessKey.Text.Trim();
            }

            return tenantIdName;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            this.GetPageGsd();

            // These prefixes must match the ones GetTenantIdName writes, or saved keys will not
            // split back into text box and radio button.
            String testtenantname = "tenantName::";
            String testtenantid = "tenantID::";

            if (!Page.IsPostBack)
            {

                if (this.PageGSD != null)
                {
                    if (this.PageGSD.AccessKeyId != null)
                    {
                        // StartsWith is case-sensitive here, so only the exact prefixes are split
                        // off. A value with neither prefix is shown whole with tenant ID selected,
                        // and saving it again adds the tenantID:: prefix.
                        if (this.PageGSD.AccessKeyId.StartsWith(testtenantname))
                        {
                            this.TxtAccessKey.Text = this.PageGSD.AccessKeyId.Substring(testtenantname.Length);

                            this.RadioButtonTName.Checked = true;
                            this.RadioButtonTID.Checked = false;
                        }

                        else if (this.PageGSD.AccessKeyId.StartsWith(testtenantid))
                        {
                            this.TxtAccessKey.Text = this.PageGSD.AccessKeyId.Substring(testtenantid.Length);

                            this.RadioButtonTName.Checked = false;
                            this.RadioButtonTID.Checked = true;
                        }
                        else
                        {
                            this.TxtAccessKey.Text = this.PageGSD.AccessKeyId;

                            this.RadioButtonTName.Checked = false;
                            this.RadioButtonTID.Checked = true;
                        }

                    }

                    
                    this.TxtSecretKey.Text = this.PageGSD.SecretKey;
                    this.TxtUsername.Text = this.PageGSD.UserName;

                    this.TxtRegion.Text = this.PageGSD.StorageRegion;
                    this.TextBoxEndPoint.Text = this.PageGSD.AccessPoint;
                }
            }
            else
            {
                // Writes the posted secret into the rendered value attribute so the box survives
                // the round trip, which a password-mode TextBox would otherwise leave empty; a
                // blank entry is not copied.
                if (!String.IsNullOrEmpty(this.TxtSecretKey.Text.Trim()))
                { 
                    this.TxtSecretKey.Attributes["value"] = this.TxtSecretKey.Text;
                }
            }

            RefreshPanelBucketVisibility();

            this.errmsg = "";

            if (!String.IsNullOrEmpty(this.PageStorageProvider))
            {
                this.LabelStorage.Text = this.PageStorageProvider;
                this.LabelStorage1.Text = this.PageStorageProvider;
            }


            // Custom shows the endpoint box so the user can type one, while named flavors hide it
            // and only change the image and field captions. A flavor that matches none of the
            // named cases keeps the default captions and uses the generic image.
            if (this.Flavor == AuthUrl.Custom)
            {
                this.PanelEndPoint.Visible = true;
                this.ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
            }
            else
            {
                this.PanelEndPoint.Visible = false;

                if (this.Flavor == AuthUrl.RackspaceUS)
                {
                    this.ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace.png";
                    this.LabelAccessKey.Text = "Username";
                    this.LabelSecret.Text = "API Key";
                }
                else if (this.Flavor == AuthUrl.RackspaceUK)
                {
                    this.ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace_uk.png";
                    this.LabelAccessKey.Text = "Username";
                    this.LabelSecret.Text = "API Key";
                }
                else if (this.Flavor == AuthUrl.HpCloud)
                {
                    this.LabelAccessKey.Text = "Account ID";
                    this.LabelSecret.Text = "Access Key";
                    this.ImageStorage.ImageUrl = "~/StorageConfig/images/hpcloud.jpeg";
                }
                else if (this.Flavor == AuthUrl.Internap)
                {
                    this.LabelAccessKey.Text = "Username";
                    this.LabelSecret.Text = "API Key";
                    this.ImageStorage.ImageUrl = "~/StorageConfig/images/internap.jpg";
                }
                else
                {
                    this.ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
                }
            }
        }

        private void RefreshPanelBucketVisibility()
        {
            if (!String.IsNullOrEmpty(this.HiddenFieldGoodConnection.Value))
            {
                this.PanelPickBucket.Visible = true;
            }
            else
            {
                this.PanelPickBucket.Visible = false;
            }
        }

        /// <summary>
        /// Parsed again from the query string value f on every read, ignoring case, so "?f=hpcloud"
        /// gives HpCloud. A missing or unknown value makes Enum.Parse throw, and the result is
        /// Custom. Enum.Parse also accepts numeric text, so f=99 parses without error even if no
        /// member has that value.
        /// </summary>
        private AuthUrl Flavor
        {
            get
            {
                String f = Request.Params["f"];

                try
                {
                    AuthUrl openfstackUrlFlavor = (AuthUrl)Enum.Parse(typeof(AuthUrl), f, true);
                    return openfstackUrlFlavor;
                }
                catch (Exception)
                {
                    return AuthUrl.Custom;
                }
            }
        }

        /// <summary>
        /// Assembles a new ConnectionEx from the trimmed endpoint, region, username and secret
        /// boxes and the prefixed tenant string. Nothing is cached, so each handler works from the
        /// current form values.
        /// </summary>
        private ConnectionEx GetOpenStackConnection()
        {
            String tenantName = GetTenantIdName();

            ConnectionEx connection = new ConnectionEx(this.TextBoxEndPoint.Text.Trim(), this.TxtRegion.Text.Trim(), tenantName, this.TxtUsername.Text.Trim(), this.TxtSecretKey.Text.Trim());                                                                                                 

            return connection;
        }       

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                ConnectionEx connection = GetOpenStackConnection();
                // The storage URL and token lifetime are shown before the containers are listed.
                // The custom format places the value inside literal text with one decimal, so a
                // TTL of 1.5 reads "Token TTL = 1.5 hrs".
                this.LabelStorageUrl.Text = connection.StorageUrl;
                this.LabelExpire.Text = connection.TokenTtlHour.ToString("Token TTL = 0.0 hrs");

                List<string> containerList = connection.GetContainers();

                // A null listing is replaced by an empty list so the placeholder can still go in
                // at index 0, the position the selection handler treats as "create new".
                if (containerList == null)
                {
                    containerList = new List<string>();
                }

                containerList.Insert(0, "{Create New Container}");

                this.DropDownListBuckets.DataSource = containerList;
                this.DropDownListBuckets.DataBind();

                DropDownListBuckets_SelectedIndexChanged(null, null);

                this.HiddenFieldGoodConnection.Value = "good";

                if (this.PageGSD != null)
                {
                    if (this.PageGSD.Bucket != null)
                    {
                        if (containerList.Contains(this.PageGSD.Bucket))
                        {
                            this.DropDownListBuckets.SelectedValue = this.PageGSD.Bucket;
                            DropDownListBuckets_SelectedIndexChanged(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag hides the container panel when RefreshPanelBucketVisibility
                // runs below, after Page_Load has already shown it.
                this.errmsg = ex.Message;
                this.HiddenFieldGoodConnection.Value = "";
            }

            RefreshPanelBucketVisibility();
        }

        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(this.TxtNewBucket.Text.Trim()))
            {
                this.errmsg = "Error: Bucket Name is Empty";
                return;
            }

            try
            {
                ConnectionEx connection = GetOpenStackConnection();
                connection.CreateContainer(this.TxtNewBucket.Text.Trim());

                // Re-running the test rebuilds the dropdown so the new name can be selected; if
                // the listing lacks that name, setting SelectedValue throws into the catch.
                BtnTestConnection_Click(null, null);
                this.DropDownListBuckets.SelectedValue = this.TxtNewBucket.Text.Trim();

                DropDownListBuckets_SelectedIndexChanged(null, null);
            }
            catch (Exception exp)
            {
                errmsg = exp.Message;
            }
        }

        protected void DropDownListBuckets_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the create-new placeholder: it shows the create panel, hides the folder
            // panel and returns before any folder work.
            if (DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelCreateBucket.Visible = true;
            }
            else
            {
                this.PanelCreateBucket.Visible = false;
            }

            if (DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelPickFolder.Visible = false;
                return;
            }

            ConnectionEx connection = GetOpenStackConnection();
            List<String> folderList = null;

            if (folderList == null)
            {
                folderList = new List<String>();
            }

            foreach (String item in folderList)
            {
                if (String.IsNullOrEmpty(item))
                {
                    folderList.Remove(item);
                    break;
                }
            }

            // The root entry goes in at index 0, and ButtonFinish saves index 0 as an empty
            // folder.
            folderList.Insert(0, "blank - {root folder}");

            this.DropDownListFolder.DataSource = folderList;
            this.DropDownListFolder.DataBind();

            this.PanelPickFolder.Visible = true;
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                ConnectionEx connection = GetOpenStackConnection();

                // The containers are fetched again so the selection is checked against what the
                // service reports now; a null listing throws in the foreach, and the catch shows
                // that message.
                List<string> containerList = connection.GetContainers();

                bool foundItemInBucketList = false;

                foreach (String container in containerList)
                {
                    if (this.DropDownListBuckets.SelectedValue == container)
                    {
                        foundItemInBucketList = true;
                        break;
                    }
                }

                if (!foundItemInBucketList)
                {
                    this.errmsg = "not a valid container";
                    return;
                }

                if (this.PageGSD == null)
                {
                    this.ErrorMsg.Text = "Session expired, please refresh page or login again";
                    return;
                }

                // Fields not assigned below come from what CopyFields takes from PageGSD; the form
                // values then overwrite the connection fields.
                VelteZoDescriptor gsd = new VelteZoDescriptor();                
                gsd.CopyFields(this.PageGSD);

                String testAccessKeyId = GetTenantIdName();

                // AccessKeyId is saved with its tenantName:: or tenantID:: prefix, the form
                // Page_Load splits on the next visit.
                gsd.AccessKeyId = testAccessKeyId;

                gsd.SecretKey = this.TxtSecretKey.Text.Trim();
                gsd.Bucket = DropDownListBuckets.SelectedValue;

                gsd.AccessPoint = this.TextBoxEndPoint.Text.Trim();
                gsd.StorageRegion = this.TxtRegion.Text.Trim();
                gsd.UserName = this.TxtUsername.Text.Trim();
                    

                
                gsd.Folder = this.DropDownListFolder.SelectedIndex > 0 ? this.DropDownListFolder.SelectedValue : "";

                // A failed Result's Reason is shown as the error.
                Result saveSTResult = SaveGSD(gsd);

                if (!saveSTResult.Success)
                {
                    this.errmsg = saveSTResult.Reason;
                    return;
                }
                
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.Message);
                this.errmsg = exp.Message;
            }
        }
    }
}
