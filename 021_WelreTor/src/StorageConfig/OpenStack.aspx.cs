/*
 * Runs a signup step that connects to an OpenStack-style object store through the
 * Rackspace.CloudFiles library, using either a named provider from the query string value f or a
 * typed auth endpoint. Each handler builds a new Connection through GetOpenStackConnection, which
 * returns null when the input yields neither a provider name nor an absolute URI. Testing lists
 * containers behind a create-new placeholder at index 0, and choosing a real container loads its
 * item names into the folder dropdown behind a root placeholder. Finish checks the container
 * against a new listing, fills SignupInfo, stores it with the bring-your-own-account settings in
 * page state, and redirects to the next configuration page.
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
    public partial class OpenStack : BasePage
    {
        private string errmsg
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

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (PageSignupInfo!=null)
                {
                   TxtAccessKey.Text = PageSignupInfo.AccessKeyId;
                   TxtSecretKey.Text = PageSignupInfo.SecretKey;
                }

                // Branding labels are overwritten only when the setting is non-empty, so otherwise
                // the text from the markup stays.
                String BrandProductName = Utils.GetTallanorSetting("Brand_ProductName");

                if (!String.IsNullOrEmpty(BrandProductName))
                {
                    this.BrandProductLabel.Text = BrandProductName;
                }

                String Brand_OpenStack = Utils.GetTallanorSetting("Brand_OpenStack");

                if (!String.IsNullOrEmpty(Brand_OpenStack))
                {
                    this.BrandOpenStackLabel.Text = Brand_OpenStack;
                }
            }
            else
            {
                // Copies the posted secret into the rendered value attribute so the box is still
                // filled after the postback; whitespace-only input is not copied.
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


            // Same flavor-to-branding mapping as the update page: only Custom shows the endpoint
            // box.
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
        /// Case-insensitive parse of the query string value f on every read. A missing or unknown
        /// value makes Enum.Parse throw, which yields Custom, so "?f=bogus" behaves like no f at
        /// all.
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
        /// Picks the auth target in two tries. The raw f value is used unless it is missing or
        /// Flavor reads as Custom, in which case the typed endpoint text is used. That text is
        /// first parsed, ignoring case, as an AuthUrl name such as "rackspaceuk" for a named
        /// provider. If that throws, it is tried as an absolute Uri for a custom endpoint, and when
        /// both fail the error is traced and null is returned.
        /// </summary>
        private Connection GetOpenStackConnection(String accesskey, String secretkey)
        {
            String theendpoint = Request.Params["f"];

            if (theendpoint == null || this.Flavor == AuthUrl.Custom)
                theendpoint = this.TextBoxEndPoint.Text.Trim();

            AuthUrl openfstackUrlFlavor;
            UserCredentials connectionCredentails;

            try
            {
               openfstackUrlFlavor = (AuthUrl)Enum.Parse(typeof(AuthUrl), theendpoint, true);
               connectionCredentails = new UserCredentials(accesskey, secretkey, openfstackUrlFlavor);
            }

            
            catch (Exception)
            {
                //maybe its a URL?
                try
                {
                    Uri custom = new Uri(theendpoint);
                    connectionCredentails = new UserCredentials(custom, accesskey, secretkey);
                }
                catch (Exception exp)
                {
                    System.Diagnostics.Trace.WriteLine(exp.Message);

                    // Only the folder handler checks for null; in the other handlers the next call
                    // on the null connection throws, and their catch handles it.
                    return null;
                }
            }

            Connection openStackConnection = new Connection(connectionCredentails);
            return openStackConnection;
        }

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                Connection openStackConnection = GetOpenStackConnection(this.TxtAccessKey.Text.Trim(), this.TxtSecretKey.Text.Trim());

                // A null listing becomes an empty list so the placeholder still lands at index 0.
                List<string> containerList = openStackConnection.GetContainers();

                if (containerList==null)
                {
                    containerList = new List<string>();
                }

                containerList.Insert(0, "{Create New Container}");

                this.DropDownListBuckets.DataSource = containerList;
                this.DropDownListBuckets.DataBind();

                DropDownListBuckets_SelectedIndexChanged(null, null);

                this.HiddenFieldGoodConnection.Value = "good";

                // Reselects a previously saved container if the new listing has it; the second
                // call to the selection handler then loads that container's folders.
                if (this.PageSignupInfo != null)
                {
                    if (this.PageSignupInfo.Bucket!=null)
                    {
                        if (containerList.Contains(this.PageSignupInfo.Bucket))
                        {
                            this.DropDownListBuckets.SelectedValue = this.PageSignupInfo.Bucket;
                            DropDownListBuckets_SelectedIndexChanged(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure clears the flag, and RefreshPanelBucketVisibility below then hides the
                // container panel, even though Page_Load showed it earlier in this request.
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
                Connection openStackConnection = GetOpenStackConnection(this.TxtAccessKey.Text.Trim(), this.TxtSecretKey.Text.Trim());
                openStackConnection.CreateContainer(this.TxtNewBucket.Text.Trim());

                // The test handler is reused to rebuild the list with the new container; setting
                // SelectedValue then throws into the catch if the name is not listed.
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
            if (DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelCreateBucket.Visible = true;
            }
            else
            {
                this.PanelCreateBucket.Visible = false;
            }

            // Index 0 is the create-new placeholder, so no folder lookup is made for it.
            if (DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelPickFolder.Visible = false;
                return;
            }

            Connection openStackConnection = GetOpenStackConnection(this.TxtAccessKey.Text.Trim(), this.TxtSecretKey.Text.Trim());
            // A null connection from a bad endpoint returns with the create panel hidden and the
            // folder panel and list left as they were.
            if (openStackConnection == null)
                return;
            List<String> folderList= openStackConnection.GetContainerItemList(this.DropDownListBuckets.SelectedValue);

            if (folderList==null)
            {
                folderList = new List<String>();

            }

            // Removes only the first empty name. The break is required because changing a List
            // while a foreach walks it makes the next step throw InvalidOperationException. For
            // items "", "a/b" and "c", the dropdown ends up as the root entry, "a/b" and "c".
            foreach (String item in folderList)
            {
                if (String.IsNullOrEmpty(item))
                {
                    folderList.Remove(item);
                    break;
                }
            }

            // The root entry goes in at index 0, and ButtonFinish saves that index as an empty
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
                Connection openStackConnection = GetOpenStackConnection(this.TxtAccessKey.Text.Trim(), this.TxtSecretKey.Text.Trim());

                // Checked against a new listing, so a selection the service no longer reports is
                // rejected with "not a valid bucket".
                List<string> containerList = openStackConnection.GetContainers();

                bool foundItemInBucketList = false;

                foreach(String container in containerList)
                {
                    if (this.DropDownListBuckets.SelectedValue==container)
                    {
                        foundItemInBucketList = true;
                        break;
                    }
                }

                if (!foundItemInBucketList)
                {
                    this.errmsg = "not a valid bucket";
                    return;
                }

                SignupInfo signupinfo = new SignupInfo();

                // Unlike the Azure page, the access key is stored as typed (trimmed), with no
                // tenant prefix and no account-name cutting.
                signupinfo.AccessKeyId = this.TxtAccessKey.Text.Trim();
                signupinfo.SecretKey = this.TxtSecretKey.Text.Trim();

                signupinfo.Bucket = DropDownListBuckets.SelectedValue;

                if (DropDownListFolder.SelectedIndex == 0)
                {
                    signupinfo.Folder = "";
                }
                else
                {
                    signupinfo.Folder = DropDownListFolder.SelectedValue;
                }

                signupinfo.BringOwnAccount = true;

                // Custom saves the typed endpoint. A named flavor saves its member name through
                // the "f" format, so RackspaceUK becomes "RackspaceUK", text that a
                // case-insensitive Enum.Parse accepts.
                if (this.Flavor == AuthUrl.Custom)
                {
                    signupinfo.AuthUrl = this.TextBoxEndPoint.Text.Trim();
                }
                else
                {
                    signupinfo.AuthUrl = this.Flavor.ToString("f");
                }

                // The page state is assigned before the endpoint setting is checked, so an empty
                // BYOC_OPENSTACK_EndPoint leaves these values set but shows an error instead of
                // redirecting.
                PageStorageReady = true;

                this.PageSignupInfo = signupinfo;

                this.PageBYOCEndPoint = Utils.GetTallanorSetting("BYOC_OPENSTACK_EndPoint");
                this.PageBYOC = true;

                if (String.IsNullOrEmpty(this.PageBYOCEndPoint))
                {
                    this.errmsg = "OPENSTACK_EndPoint is null";
                    return;
                }

                // Response.Redirect ends processing of this request once the state above is
                // stored.
                Response.Redirect(this.StorageConfigNextPage);
            }
            catch (Exception exp)
            {
                // Errors here are only traced and are not shown on the page.
                System.Diagnostics.Trace.WriteLine(exp.Message);
            }
        }
    }
}
