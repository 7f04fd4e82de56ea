/*
 * Connects a web form to an Azure Blob storage account from a typed account name or endpoint plus
 * a key, lists its containers, lets the user create one, and stores the chosen container in the
 * signup info. Each button handler rebuilds the credentials and CloudBlobClient from the text
 * boxes rather than keeping a client between requests. A hidden field set to "good" after a
 * successful listing is the shared flag RefreshPanelVisibility reads to show the container panel.
 * Index 0 of the container list is always a create-new placeholder, which the selection handler
 * treats specially, and Finish re-checks the choice against the service before saving and
 * redirecting.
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
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;

namespace WelreTor.StorageConfig
{
    public partial class AzureBlob : BasePage
    {
        /// <summary>
        /// True once a connection test has seen a container whose name contains a dot; such
        /// containers are left out of the list. Before any test the ViewState entry is missing, and
        /// the getter reports false.
        /// </summary>
        public bool SawDotName
        {
            get
            {
                if (this.ViewState["SawDotName"] == null)
                    return false;

                return (bool)this.ViewState["SawDotName"];
            }
        }

        /// <summary>
        /// Reads and writes the error label directly. Page_Load blanks it on every request, and
        /// ASP.NET runs Page_Load before click handlers, so a message a handler sets shows for that
        /// one response only.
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

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                if (PageSignupInfo != null)
                {
                    this.TxtAccessKey.Text = PageSignupInfo.AccessKeyId;
                    this.TxtSecretKey.Text = PageSignupInfo.SecretKey;
                }
            }
            else
            {
                // Puts the posted secret back into the rendered value attribute so the box comes
                // back filled after a postback, which a password-mode TextBox does not do by
                // itself; a blank entry is not copied.
                if (!String.IsNullOrEmpty(this.TxtSecretKey.Text.Trim()))
                {
                    this.TxtSecretKey.Attributes["value"] = this.TxtSecretKey.Text;
                }
            }

            RefreshPanelVisibility();
            this.errmsg = "";
        }

        /// <summary>
        /// Any non-empty hidden field value counts as a good connection. The field round-trips with
        /// the form, so after one successful test the panel stays visible on later postbacks until
        /// a failed test resets it to empty.
        /// </summary>
        private void RefreshPanelVisibility()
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
        /// Cuts the typed value down to a bare account name: the text before the first dot is kept,
        /// but only when the dot is not the first character, and then everything up to the last
        /// slash is dropped. For example "x/myacct.suffix" becomes "x/myacct" and then "myacct",
        /// and a plain "myacct" passes through unchanged.
        /// </summary>
        public String AccountName
        {
            get
            {
                String theAccessKeyId = this.TxtAccessKey.Text.Trim();
                String AccountName = theAccessKeyId;
                int firstDot = AccountName.IndexOf(".");
                if (firstDot > 0)
                {
                    AccountName = theAccessKeyId.Substring(0, firstDot);
                }

                int firstSlash = AccountName.LastIndexOf("/");
                if (firstSlash >= 0)
                {
                    AccountName = AccountName.Substring(firstSlash + 1);
                }

                return AccountName;
            }
        }

         protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
             try
             {

                 StorageCredentialsAccountAndKey azureCredential = new StorageCredentialsAccountAndKey(AccountName, this.TxtSecretKey.Text.Trim());

                 // The true argument selects HTTPS endpoints for the account.
                 CloudStorageAccount azureAccount = new CloudStorageAccount(azureCredential, true);
                 CloudBlobClient azureClient = azureAccount.CreateCloudBlobClient();

                 System.Collections.Generic.IEnumerable<CloudBlobContainer> containers = azureClient.ListContainers();

                 List<String> containerList = new List<string>();
                 // The placeholder is added first so it sits at index 0, which the selection
                 // handler reads as "create a new container".
                 containerList.Add("{Create New Container}");

                 bool sawDotName = false;

                 foreach (CloudBlobContainer container in containers)
                 {
                     // Names containing a dot are skipped and only recorded through SawDotName;
                     // the reserved $root container is skipped as well.
                     if (container.Name.Contains("."))
                     {
                         sawDotName = true;
                         continue;
                     }

                     if (container.Name == "$root") //if root then exclude
                         continue;

                     containerList.Add(container.Name);
                 }

                 this.ViewState["SawDotName"] = sawDotName; //the container name contains "."

                this.DropDownListBuckets.DataSource = containerList;
                this.DropDownListBuckets.DataBind();

                DropDownListBuckets_SelectedIndexChanged(null, null);

                this.HiddenFieldGoodConnection.Value = "good";

                // A bucket saved earlier is preselected only if this listing still contains it.
                if (this.PageSignupInfo != null)
                {
                    if (this.PageSignupInfo.Bucket != null)
                    {
                        if (containerList.Contains(this.PageSignupInfo.Bucket))
                        {
                            this.DropDownListBuckets.SelectedValue = this.PageSignupInfo.Bucket;
                            DropDownListBuckets_SelectedIndexChanged(null, null);
                        }
                    }
                } 


             }
             catch(Exception exp)
             {
                 // Clearing the flag makes RefreshPanelVisibility below hide the container panel,
                 // since this handler runs after Page_Load has already refreshed it.
                 this.errmsg = exp.Message;
                 this.HiddenFieldGoodConnection.Value = "";
             }

             RefreshPanelVisibility();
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
                 StorageCredentialsAccountAndKey azureCredential = new StorageCredentialsAccountAndKey(AccountName, this.TxtSecretKey.Text.Trim());
                 CloudStorageAccount azureAccount = new CloudStorageAccount(azureCredential, true);
                 CloudBlobClient azureClient = azureAccount.CreateCloudBlobClient();

                 CloudBlobContainer container = azureClient.GetContainerReference(this.TxtNewBucket.Text.Trim());
                 container.Create();


                 // Re-running the test rebuilds the list so the new container is in it before it
                 // is selected. If the name contains a dot it is filtered out, so setting
                 // SelectedValue throws and the catch shows the message.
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
            // Index 0 is the create-new placeholder: it shows the create panel and hides the
            // folder panel, and any real container does the opposite.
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
            }
            else
                this.PanelPickFolder.Visible = true;  
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                StorageCredentialsAccountAndKey azureCredential = new StorageCredentialsAccountAndKey(AccountName, this.TxtSecretKey.Text.Trim());
                CloudStorageAccount azureAccount = new CloudStorageAccount(azureCredential, true);
                CloudBlobClient gAzure = azureAccount.CreateCloudBlobClient();

                // The containers are listed again so that only a name the service still reports is
                // accepted; any other selection ends with "not a valid bucket".
                System.Collections.Generic.IEnumerable<CloudBlobContainer> containers = gAzure.ListContainers();

                List<String> containerNameList = new List<string>();
                bool foundItemInBucketList = false;

                foreach (CloudBlobContainer container in containers)
                {
                    if (DropDownListBuckets.SelectedValue == container.Name)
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

                // The derived account name, not the raw typed text, is saved as the access key id.
                signupinfo.AccessKeyId = AccountName;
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

                // The state for the next step is set before Response.Redirect, which ends
                // processing of this request.
                PageStorageReady = true;
                
                this.PageSignupInfo = signupinfo;
                this.PageBYOCEndPoint = Utils.GetTallanorSetting("BYOC_AZURE_EndPoint");
                this.PageBYOC = true;

                Response.Redirect(this.StorageConfigNextPage);
            }
            catch (Exception exp)
            {
                System.Diagnostics.Trace.WriteLine(exp.Message);
            }
        }
    }
}
