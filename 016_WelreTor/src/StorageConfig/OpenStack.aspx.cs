/*
 * Wizard step for container storage reached through credentials for a chosen authentication
 * target: the "f" request parameter names a known AuthUrl member, or otherwise the user types a
 * custom endpoint. Page_Load adapts the image, key captions and endpoint box to that choice. Every
 * handler builds a new connection through GetOpenStackConnection from the current text boxes. The
 * user tests the keys to fill the container list, picks or creates a container and a folder, then
 * the choice and the target are saved on the base page before a redirect. A hidden field carries
 * the tested state across postbacks.
 */
using VelteZo;
using Rackspace.CloudFiles;
using Rackspace.CloudFiles.Domain;
using Rackspace.CloudFiles.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web.UI.WebControls;

namespace WelreTor.StorageConfig
{
    public partial class OpenStack : WelreTor.BasePage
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

        /// <summary>
        /// Runs before click handlers, so the cleared message only drops the previous request's
        /// error.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (this.PageSignupInfo != null)
                {
                    TxtAccessKey.Text = this.PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = this.PageSignupInfo.SecretKey;
                }
            }

            RefreshPanelBucketVisibility();

            errmsg = "";

            // Both labels take the provider name only when the base page has one; otherwise the
            // markup's text stays.
            if (!String.IsNullOrEmpty(PageStorageProvider))
            {
                LabelStorage.Text = PageStorageProvider;
                LabelStorage1.Text = PageStorageProvider;
            }

            // The custom target shows the endpoint box; named targets hide it, swap the image and
            // pick which localized captions label the two key fields. A named value matched by
            // none of the branches keeps the generic image and the markup's captions.
            if (this.Flavor == AuthUrl.CUSTOM)
            {
                PanelEndPoint.Visible = true;
                ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
            }
            else
            {
                PanelEndPoint.Visible = false;

                if (this.Flavor == AuthUrl.US)
                {
                    ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace.png";
                    LabelAccessKey.Text = LocUse.Text;
                    LabelSecret.Text = LocAPIKey.Text;
                }
                else if (this.Flavor == AuthUrl.UK)
                {
                    ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace_uk.png";
                    LabelAccessKey.Text =  LocUse.Text;
                    LabelSecret.Text = LocAPIKey.Text;
                }
                else if (this.Flavor == AuthUrl.CLOUDPRO)
                {
                    LabelAccessKey.Text = LocAccID.Text;
                    LabelSecret.Text = LocAccKey.Text;
                    ImageStorage.ImageUrl = "~/StorageConfig/images/hpcloud.jpeg";
                }
                else if (this.Flavor == AuthUrl.INT_US)
                {
                    LabelAccessKey.Text = LocUse.Text;
                    LabelSecret.Text = LocAPIKey.Text;
                    ImageStorage.ImageUrl = "~/StorageConfig/images/internap.jpg";
                }
                else
                    ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
            }
        }

        private void RefreshPanelBucketVisibility()
        {
            if (!String.IsNullOrEmpty(HiddenFieldGoodConnection.Value))
                PanelPickBucket.Visible = true;
            else
                PanelPickBucket.Visible = false;   
        }

        /// <summary>
        /// Parses the "f" parameter case-insensitively, so "?f=uk" gives AuthUrl.UK; a missing or
        /// unknown value makes Enum.Parse throw and the result is CUSTOM.
        /// </summary>
        private AuthUrl Flavor
        {
            get
            {
                string tmp =  Request.Params["f"];

                try
                {
                    AuthUrl f = (AuthUrl)Enum.Parse(typeof(AuthUrl), tmp, true);
    
                    return f;
                }
                catch (Exception)
                {
                    return AuthUrl.CUSTOM;
                }

            }
        }

        /// <summary>
        /// The endpoint text is the raw "f" value, or the typed endpoint when "f" is absent or does
        /// not parse. Text naming an AuthUrl member selects that built-in target; anything else
        /// must be an absolute URI, or the error is traced and null returned. With no "f" and an
        /// absolute https address in the box, the enum parse throws and the Uri branch builds the
        /// credentials.
        /// </summary>
        private Connection GetOpenStackConnection(string accesskey, string secretkey)
        {
          
            string customendpoint = Request.Params["f"];

            // Flavor parses the same parameter, so a present but unknown "f" also falls back to
            // the text box.
            if (customendpoint == null || this.Flavor == AuthUrl.CUSTOM)
                customendpoint = TextBoxEndPoint.Text.Trim();

            AuthUrl flavor; 
            UserCredentials creds;

            try
            {
                 flavor = (AuthUrl)Enum.Parse(typeof(AuthUrl), customendpoint, true);
                 creds = new UserCredentials(accesskey, secretkey, flavor);
            }
            catch(Exception)
            {
                try
                {
                    Uri u = new Uri(customendpoint);
                    creds = new UserCredentials(u, accesskey, secretkey);

                }
                catch (Exception endPointExcp)
                {
                    System.Diagnostics.Trace.WriteLine(endPointExcp.Message);
                    return null;
                }
            }


            Connection conn = new Connection(creds);

            return conn;
        }

      

        /// <summary>
        /// A null container list counts as empty, and index 0 becomes the create-new entry. Success
        /// marks the hidden field; any exception shows its message and clears it.
        /// </summary>
        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                var containerList = conn.GetContainers();

                if (containerList == null)
                    containerList = new List<string>();

                containerList.Insert(0, "{Create New Container}");

                DropDownListBuckets.DataSource = containerList;
                DropDownListBuckets.DataBind();

                // Called directly because DataBind raises no change event; this refreshes the
                // panels for the new selection.
                DropDownListBuckets_SelectedIndexChanged(null, null);

                HiddenFieldGoodConnection.Value = "good";
                if (PageSignupInfo != null)
                {
                    if (PageSignupInfo.Bucket != null)
                    {
                        // A saved container is reselected only if it is still listed.
                        if (containerList.Contains(PageSignupInfo.Bucket))
                        {
                            DropDownListBuckets.SelectedValue = PageSignupInfo.Bucket;
                            DropDownListBuckets_SelectedIndexChanged(null, null);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                errmsg = err.Message;
                HiddenFieldGoodConnection.Value = "";
            }

            // Needed because Page_Load set visibility from the hidden field's old value before
            // this handler changed it.
            this.RefreshPanelBucketVisibility();
        }

        /// <summary>
        /// Creates the container, then reruns the connection test to rebind the list so the new
        /// name can be selected.
        /// </summary>
        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Bucket Name is Empty";
                return;
            }

            try
            {
                Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                conn.CreateContainer(TxtNewBucket.Text.Trim());

                BtnTestConnection_Click(null, null);

                DropDownListBuckets.SelectedValue = TxtNewBucket.Text.Trim();
                DropDownListBuckets_SelectedIndexChanged(null, null);


            }
            catch (Exception err)
            {
                errmsg = err.Message;
            }
        }

        /// <summary>
        /// Index 0 is the create-new entry, which shows the create panel and hides the folder
        /// panel; any other index loads that container's item names as folder choices.
        /// </summary>
        protected void DropDownListBuckets_SelectedIndexChanged(object sender, EventArgs e)
        {

            if (DropDownListBuckets.SelectedIndex == 0)
            {
                PanelCreateBucket.Visible = true;
            }
            else
                PanelCreateBucket.Visible = false;

            if (DropDownListBuckets.SelectedIndex == 0)
            {
                PanelPickFolder.Visible = false;
            }
            else
            {
                Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                // Null means the endpoint text was neither a known target nor a valid URI, so the
                // folder panel stays hidden.
                if (conn == null)
                {
                    errmsg = "Error: invalid endpoint";
                    PanelPickFolder.Visible = false;
                    return;
                }

                var containerList = conn.GetContainerItemList(DropDownListBuckets.SelectedValue);

                if (containerList == null)
                    containerList = new List<string>();

                // Removes only the first empty name; the break is required because changing a List
                // during foreach makes the next step of the loop throw. ["", "docs"] becomes
                // ["docs"], then the root entry goes ahead of it.
                foreach(string item in containerList)
                {
                    if(String.IsNullOrEmpty(item))
                    {
                        containerList.Remove(item);
                        break;
                    }
                }
               
                containerList.Insert(0, "blank - {root folder}");

                DropDownListFolder.DataSource = containerList;
                DropDownListFolder.DataBind();

                PanelPickFolder.Visible = true;
            }
        }

        /// <summary>
        /// Confirms the selected container against a fresh listing, then saves keys, container,
        /// folder and authentication target, and redirects once the endpoint setting is found.
        /// </summary>
        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                var containerList = conn.GetContainers();

                bool goodcontainer = false;

                foreach (var item in containerList)
                {
                    if (DropDownListBuckets.SelectedValue == item)
                    {
                        goodcontainer = true;
                        break;
                    }
                }

                if (goodcontainer == false)
                {
                    errmsg = "not a valid container";
                    return;
                }
            
                var infotosave = new SignupInfo()
                {
                    AccessKeyId = TxtAccessKey.Text.Trim(),
                    SecretKey = TxtSecretKey.Text.Trim(),
                    Bucket = DropDownListBuckets.SelectedValue,
                };

                if (DropDownListFolder.SelectedIndex == 0)
                    infotosave.Folder = "";
                else
                    infotosave.Folder = DropDownListFolder.SelectedValue;

                infotosave.BringOwnAccount = true;


               // A custom target saves the typed endpoint; otherwise format "f" saves the member
               // name, so AuthUrl.UK is stored as "UK".
               if(this.Flavor == AuthUrl.CUSTOM)
               {
                    infotosave.AuthUrl = TextBoxEndPoint.Text.Trim();
               }
                else
                     infotosave.AuthUrl = Flavor.ToString("f");


               // These are assigned before the endpoint check, so they stay set even when the
               // check below returns without redirecting.
               base.PageStorageReady = true;

               base.PageSignupInfo = infotosave;

               base.PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_OPENSTACK_EndPoint");
               base.PageBYOC = true;

               if (String.IsNullOrEmpty(base.PageBYOCEndPoint))
               {
                  errmsg = "OPENSTACK_EndPoint is null";
                  return;
               }

                // Response.Redirect ends the request by throwing ThreadAbortException, which the
                // catch below only traces.
                Response.Redirect(StorageConfigNextPage);
            }
            catch (Exception err)
            {
                System.Diagnostics.Trace.WriteLine(err.Message);
            }
        }

    }
}
