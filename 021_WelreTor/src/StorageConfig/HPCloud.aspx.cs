/*
 * Runs a storage setup page for OpenStack-style object storage, whose provider flavor comes from
 * the "f" request value. Page_Load prefills the form from saved signup info on the first visit and
 * relabels it for the flavor. The test button connects with the typed credentials, lists
 * containers into a drop-down and marks success in a hidden field that controls the bucket panel.
 * Picking or creating a container refreshes the create and folder panels. The finish handler
 * rechecks the container, stores a new SignupInfo in page state and redirects to the next step,
 * and every server call builds a fresh connection from the current text boxes.
 */
using System;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Diagnostics;

using Rackspace.CloudFiles.Utils;

using VelteZo;


namespace WelreTor.StorageConfig
{
    public class HPCloud : WelreTor.BasePage
    {
        protected System.Web.UI.WebControls.Label LabelStorage;
        protected System.Web.UI.WebControls.Label LabelStorage1;
        protected System.Web.UI.WebControls.Label ErrorMsg;
        protected System.Web.UI.WebControls.Panel PanelEndPoint;
        protected System.Web.UI.WebControls.TextBox TextBoxEndPoint;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.TextBox TxtRegion;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator4;
        protected System.Web.UI.WebControls.Label LabelAccessKey;
        protected System.Web.UI.WebControls.TextBox TxtAccessKey;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.TextBox TxtUsername;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator3;
        protected System.Web.UI.WebControls.Label LabelSecret;
        protected System.Web.UI.WebControls.TextBox TxtSecretKey;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected System.Web.UI.WebControls.Button BtnTestConnection;
        protected System.Web.UI.WebControls.HiddenField HiddenFieldGoodConnection;
        protected System.Web.UI.WebControls.Panel PanelPickBucket;
        protected System.Web.UI.WebControls.Label LabelExpire;
        protected System.Web.UI.WebControls.Label LabelStorageUrl;
        protected System.Web.UI.WebControls.DropDownList DropDownListBuckets;
        protected System.Web.UI.WebControls.Panel PanelCreateBucket;
        protected System.Web.UI.WebControls.TextBox TxtNewBucket;
        protected System.Web.UI.WebControls.Button BtnCreateBucket;
        protected System.Web.UI.WebControls.Panel PanelPickFolder;
        protected System.Web.UI.WebControls.Panel PanelFolderDropDown;
        protected System.Web.UI.WebControls.DropDownList DropDownListFolder;
        protected System.Web.UI.WebControls.LinkButton LinkButtonNext;
        protected System.Web.UI.WebControls.Image ImageStorage;

        #region "Properties"

        /// <summary>
        /// Backed by the ErrorMsg label's text, so setting it is how the handlers report a failure
        /// on the page.
        /// </summary>
        private string errmsg
        {
            get
            {
                return this.ErrorMsg.Text;
            }
            set
            {
                this.ErrorMsg.Text = value;
            }
        }

        #endregion


        /// <summary>
        /// On a postback this runs before the click and selection handlers, so clearing errmsg here
        /// never wipes a message that a handler sets later in the same request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                if (this.PageSignupInfo != null)
                {

                    TxtAccessKey.Text = this.PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = this.PageSignupInfo.SecretKey;

                    TxtUsername.Text = this.PageSignupInfo.UserName;
                    TxtRegion.Text = this.PageSignupInfo.StorageRegion;
                    TextBoxEndPoint.Text = this.PageSignupInfo.AuthUrl;

                }
            }
            else
            {
                if (!string.IsNullOrEmpty(TxtSecretKey.Text.Trim()))
                {
                    // Copies the posted secret into the rendered value attribute so the field
                    // shows it again after the round trip; blank or whitespace-only input is left
                    // alone.
                    TxtSecretKey.Attributes["value"] = TxtSecretKey.Text;
                }
            }

            // Reads the hidden field's posted value, so the bucket panel stays visible on later
            // postbacks once a connection test has succeeded.
            RefreshPanelBucketVisibility();
            errmsg = "";

            if (!string.IsNullOrEmpty(this.PageStorageProvider))
            {
                this.LabelStorage.Text = this.PageStorageProvider;
                this.LabelStorage1.Text = this.PageStorageProvider;
            }

            // HPCloud, which is also the fallback flavor, is the only one that shows the endpoint
            // box; the others hide it and rename the two credential labels to their provider's
            // terms.
            if (this.Flavor == AuthUrl.CloudFilesHPCloud)
            {

                PanelEndPoint.Visible = true;
                this.ImageStorage.ImageUrl = "~/StorageConfig/images/hpcloud.jpeg";
            }
            else
            {
                PanelEndPoint.Visible = false;

                switch (this.Flavor)
                {
                    case AuthUrl.Rackspace:

                        this.ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace.png";
                        this.LabelAccessKey.Text = "Username";
                        this.LabelSecret.Text = "API Key";


                        break;

                    case AuthUrl.RackspaceUK:
                        this.ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace_uk.png";
                        this.LabelAccessKey.Text = "Username";
                        this.LabelSecret.Text = "API Key";

                        break;

                    case AuthUrl.OpenStack:

                        this.LabelAccessKey.Text = "Account ID";
                        this.LabelSecret.Text = "Access Key";
                        this.ImageStorage.ImageUrl = "~/StorageConfig/images/hpcloud.jpeg";

                        break;

                    case AuthUrl.Internap:

                        this.LabelAccessKey.Text = "Username";
                        this.LabelSecret.Text = "API Key";
                        this.ImageStorage.ImageUrl = "~/StorageConfig/images/internap.jpg";

                        break;

                    default:

                        this.ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
                        break;


                }

            }
        }

        /// <summary>
        /// The hidden field is the only signal here: any non-empty value means the last connection
        /// test succeeded.
        /// </summary>
        private void RefreshPanelBucketVisibility()
        {
            if (!string.IsNullOrEmpty(this.HiddenFieldGoodConnection.Value))
            {
                this.PanelPickBucket.Visible = true;
            }
            else
            {
                this.PanelPickBucket.Visible = false;
            }
        }

        /// <summary>
        /// Parses the "f" request parameter case-insensitively, so f=rackspaceuk yields
        /// RackspaceUK. A missing or unknown value makes Enum.Parse throw, and the catch falls back
        /// to CloudFilesHPCloud.
        /// </summary>
        private Rackspace.CloudFiles.Utils.AuthUrl Flavor
        {
            get
            {
                string s = Request.Params["f"];
                try
                {
                    Rackspace.CloudFiles.Utils.AuthUrl flavor = (Rackspace.CloudFiles.Utils.AuthUrl)Enum.Parse(typeof(Rackspace.CloudFiles.Utils.AuthUrl), s, true);
                    return flavor;
                }
                catch (Exception)
                {
                    return Rackspace.CloudFiles.Utils.AuthUrl.CloudFilesHPCloud;
                }
            }
        }

        private Rackspace.CloudFiles.ConnectionEx GetOpenStackConnection()
        {

            // The arguments are endpoint, region, access key, username and secret, in that order
            // and all trimmed. Nothing is cached, so each handler uses whatever is in the text
            // boxes at that moment.
            Rackspace.CloudFiles.ConnectionEx ocex = new Rackspace.CloudFiles.ConnectionEx(TextBoxEndPoint.Text.Trim(), TxtRegion.Text.Trim(), TxtAccessKey.Text.Trim(), TxtUsername.Text.Trim(), TxtSecretKey.Text.Trim());

            return ocex;
        }

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                Rackspace.CloudFiles.ConnectionEx cn = GetOpenStackConnection();
                LabelStorageUrl.Text = cn.StorageUrl;

                // The custom numeric format wraps 0.0 in literal text, so a TTL of 24 shows as
                // "Token TTL = 24.0 hrs".
                LabelExpire.Text = cn.TokenTtlHour.ToString("Token TTL = 0.0 hrs");

                List<string> l = cn.GetContainers();
                if (l == null)
                {
                    l = new List<string>();
                }

                // Index 0 always holds this placeholder. DropDownListBuckets_SelectedIndexChanged
                // treats index 0 as the create-new choice, and ButtonFinish_Click refuses it
                // unless a real container has the same name.
                l.Insert(0, "{Create New Container}");

                DropDownListBuckets.DataSource = l;
                DropDownListBuckets.DataBind();
                // Binding in code raises no SelectedIndexChanged event, so the handler is called
                // directly to refresh the create and folder panels for the current selection.
                DropDownListBuckets_SelectedIndexChanged(null, null);
                // This is set only after listing succeeded; RefreshPanelBucketVisibility at the
                // end reads it to show the bucket panel.
                this.HiddenFieldGoodConnection.Value = "good";

                if (this.PageSignupInfo != null)
                {
                    if (this.PageSignupInfo.Bucket != null)
                    {
                        // The saved bucket is selected only when it is in the list, because
                        // setting SelectedValue to a value with no matching item throws.
                        if (l.Contains(this.PageSignupInfo.Bucket))
                        {
                            this.DropDownListBuckets.SelectedValue = this.PageSignupInfo.Bucket;
                            DropDownListBuckets_SelectedIndexChanged(null, null);
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Any failure shows its message and clears the success flag, which hides the
                // bucket panel through the refresh below.
                errmsg = ex.Message;
                this.HiddenFieldGoodConnection.Value = "";
            }

            RefreshPanelBucketVisibility();
        }

        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            // A whitespace-only name counts as empty, and no server call is made.
            if (string.IsNullOrEmpty(this.TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Bucket Name is Empty";
                return;
            }
            try
            {
                Rackspace.CloudFiles.ConnectionEx cn = GetOpenStackConnection();
                cn.CreateContainer(TxtNewBucket.Text.Trim());
                // Reruns the connection test to rebind the list with the new container, then
                // selects it. If the fresh listing lacks that name, setting SelectedValue throws
                // and the catch shows the message.
                BtnTestConnection_Click(null, null);
                DropDownListBuckets.SelectedValue = TxtNewBucket.Text.Trim();
                DropDownListBuckets_SelectedIndexChanged(null, null);
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
            }

        }

        protected void DropDownListBuckets_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the create-new placeholder, so it shows the create panel and hides folder
            // selection.
            if (DropDownListBuckets.SelectedIndex == 0)
            {
                PanelCreateBucket.Visible = true;
            }
            else
            {
                PanelCreateBucket.Visible = false;
            }

            if (DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelPickFolder.Visible = false;
                return;
            }

            Rackspace.CloudFiles.ConnectionEx cn = GetOpenStackConnection();
            List<string> l = null;
            if (l == null)
            {
                l = new List<string>();
            }

            // Removes only the first empty entry. The break is required because changing a list
            // while enumerating it makes the next iteration throw.
            foreach (string b in l)
            {
                if (string.IsNullOrEmpty(b))
                {
                    l.Remove(b);
                    break;
                }
            }

            l.Insert(0, "blank - {root folder}");
            DropDownListFolder.DataSource = l;
            DropDownListFolder.DataBind();
            this.PanelPickFolder.Visible = true;
        }

        /// <summary>
        /// Checks the selection against a fresh container listing before saving, so a container
        /// removed since the test, or the create-new placeholder, is refused with an error.
        /// </summary>
        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                Rackspace.CloudFiles.ConnectionEx cn = GetOpenStackConnection();

                List<string> containers = cn.GetContainers();
                bool bFoundContainer = false;

                foreach (string ctemp in containers)
                {
                    if (DropDownListBuckets.SelectedValue == ctemp)
                    {
                        bFoundContainer = true;
                        break;
                    }
                }

                if (!bFoundContainer)
                {
                    errmsg = "not a valid container";
                    return;
                }


                //Generate Signup Info
                VelteZo.SignupInfo si = new VelteZo.SignupInfo();
                // Values come from the text boxes as they are now, trimmed, not from the earlier
                // test. The folder is left blank and the account is marked as the user's own.
                si.AccessKeyId = TxtAccessKey.Text.Trim();
                si.SecretKey = TxtSecretKey.Text.Trim();

                si.Bucket = DropDownListBuckets.SelectedValue; //Get from drop down list
                si.Folder = "";
                
                si.BringOwnAccount = true;
                si.AuthUrl = TextBoxEndPoint.Text.Trim();

                si.UserName = TxtUsername.Text.Trim();
                si.StorageRegion = TxtRegion.Text.Trim();
                
                // Page state is updated before the endpoint check, so a missing
                // BYOC_HPCLOUD2_EndPoint setting leaves the new signup info stored but stops the
                // redirect with an error.
                this.PageStorageReady = true;
                this.PageSignupInfo = si;

                this.PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_HPCLOUD2_EndPoint");
                this.PageBYOC = true;

                if (string.IsNullOrEmpty(this.PageBYOCEndPoint))
                {
                    errmsg = "HPCLOUD2_EndPoint is null";
                    return;
                }

                Response.Redirect(this.StorageConfigNextPage);

            }
            catch (Exception ex1)
            {
                // Failures here go only to the trace output; the page shows no message for them.
                System.Diagnostics.Trace.WriteLine(ex1.Message);
                return;
            }
        }

    }
}
