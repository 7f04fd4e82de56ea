/*
 * Walks the user through pointing a storage descriptor at an Azure blob container. The account
 * name and key are checked by listing the account's containers, which fills a bucket drop-down
 * whose first entry stands for creating a new container. HiddenFieldGoodConnection remembers
 * across postbacks that this check passed, and RefreshPanelVisibility shows the picker only then.
 * Creating a container reruns the check so the new name appears selected. ButtonFinish_Click
 * re-lists containers to confirm the choice, copies PageGSD into a new VelteZoDescriptor with the
 * new keys, bucket and an empty folder, and hands it to SaveGSD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using user;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;

namespace WelreTor.StorageConfig
{
    public partial class AzureBlobUpdate : UpdateBasePage
    {
        /// <summary>
        /// True once the last connection test found a container whose name contains a dot; such
        /// containers are left out of the list. Reads false before any test has run.
        /// </summary>
        public bool SawDotName
        {
            get
            {
                if (this.ViewState["SawDotName"] == null)
                {
                    return false;
                }
                else
                {
                    return (bool)this.ViewState["SawDotName"];
                }
            }
        }

        /// <summary>
        /// Shorthand for the error label's text, used for both errors and status messages.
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
        
        protected void Page_Load(Object sender, EventArgs e)
        {
            // Called before PageGSD is read below, on every request whether postback or not.
            GetPageGsd();

            // Panel visibility is recomputed each request from the hidden field, whose value
            // survives postbacks.
            RefreshPanelVisibility();

            if (!IsPostBack)
            {
                if (PageGSD != null)
                {
                    TxtAccessKey.Text = PageGSD.AccessKeyId;
                    TxtSecretKey.Text = PageGSD.SecretKey;
                    
                }

                errmsg = baseErrmsg;
            }
            else
            {
                // On postback the posted secret is written into the box's value attribute so the
                // key is rendered back into the page; an empty or blank key is left alone.
                if (!String.IsNullOrEmpty(TxtSecretKey.Text.Trim()))
                {
                    TxtSecretKey.Attributes["value"] = TxtSecretKey.Text;
                }

                // Clears the start-up message so each postback shows only what its handler sets.
                errmsg = "";
            }
        }

        private void RefreshPanelVisibility()
        {
            if (!String.IsNullOrEmpty(HiddenFieldGoodConnection.Value.ToString()))
            {
                PanelPickBucket.Visible = true;
            }
            else
            {
                PanelPickBucket.Visible = false;
            }
        }

        public String AccountName
        {
            get
            {
                String accessKeyId = TxtAccessKey.Text.Trim();

                String accountName = accessKeyId;
                int dotIndex = accountName.IndexOf(".");
                if (dotIndex > 0)
                {
                    accountName = accessKeyId.Substring(0, dotIndex);
                }

                int lastSlashIndex = accountName.LastIndexOf("/");
                if (lastSlashIndex >= 0)
                {
                    accountName = accountName.Substring(lastSlashIndex + 1);
                }

                return accountName;
            }
        }

        protected void BtnTestConnection_Click(Object sender, EventArgs e)
        {
            try
            {
                StorageCredentialsAccountAndKey key = new StorageCredentialsAccountAndKey(
                                AccountName,
                                TxtSecretKey.Text.Trim());
                // The true argument makes the account use HTTPS endpoints.
                CloudStorageAccount acct = new CloudStorageAccount(key, true);
                Microsoft.WindowsAzure.StorageClient.CloudBlobClient client =
                        acct.CreateCloudBlobClient();

                var containers = client.ListContainers();


                List<String> containerNames = new List<String>();
                // Index 0 is the placeholder that DropDownListBuckets_SelectedIndexChanged treats
                // as create-new.
                containerNames.Add("{Create New Bucket}");
                bool sawDotName = false;
                foreach (var container in containers)
                {
                    // Names with a dot are skipped and only recorded in SawDotName.
                    if (container.Name.Contains(".") == true)
                    {
                        sawDotName = true;
                        continue;
                    }


                    //this is forbidden
                    if (container.Name == "$root")
                    {
                        continue;
                    }

                    containerNames.Add(container.Name);
                }

                // Kept in ViewState so SawDotName still answers on later postbacks.
                this.ViewState["SawDotName"] = sawDotName;

                this.DropDownListBuckets.DataSource = containerNames;
                this.DropDownListBuckets.DataBind();

                if (PageGSD != null)
                {
                    // Setting SelectedValue to a name not in the list throws. The empty catch then
                    // leaves the placeholder selected and LabelOldBucket unchanged, for example
                    // when the saved bucket is gone or has a dot in its name.
                    try
                    {
                        this.DropDownListBuckets.SelectedValue = PageGSD.Bucket;
                        this.LabelOldBucket.Text = PageGSD.Bucket;
                    }
                    catch (Exception) { }
                }

                // Called directly so the create and folder panels match the new selection without
                // a client event.
                DropDownListBuckets_SelectedIndexChanged(null, null);
                // Marks the connection as tested; the catch clears the flag, so a failed test
                // hides the bucket picker again.
                HiddenFieldGoodConnection.Value = "good";

            }
            catch (Exception error)
            {
                this.errmsg = error.Message;
                HiddenFieldGoodConnection.Value = "";
            }

            RefreshPanelVisibility();
        }

        protected void BtnCreateBucket_Click(Object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Bucket Name is Empty";
                return;
            }

            try
            {
                StorageCredentialsAccountAndKey key = new StorageCredentialsAccountAndKey(
                                AccountName,
                                TxtSecretKey.Text.Trim());
                CloudStorageAccount acct = new CloudStorageAccount(key, true);
                Microsoft.WindowsAzure.StorageClient.CloudBlobClient client =
                        acct.CreateCloudBlobClient();

                // Any error from GetContainerReference or Create, such as a refused name, ends in
                // the catch and is shown in the label.
                var container = client.GetContainerReference(TxtNewBucket.Text.Trim());

                container.Create();

                // Rerunning the test refreshes the list. If the new name contains a dot it is
                // filtered out, so the SelectedValue assignment throws and its message is shown.
                BtnTestConnection_Click(null, null);
                this.DropDownListBuckets.SelectedValue = TxtNewBucket.Text.Trim();

                DropDownListBuckets_SelectedIndexChanged(null, null);
            }
            catch (Exception error)
            {
                errmsg = error.Message;
            }
        }

        protected void DropDownListBuckets_SelectedIndexChanged(Object sender, EventArgs e)
        {
            // Index 0 is the create-new placeholder: it shows the create panel and hides the
            // folder picker.
            if (DropDownListBuckets.SelectedIndex == 0)
            {
                PanelCreateBucket.Visible = true;
            }
            else
            {
                PanelCreateBucket.Visible = false;
            }

            if (this.DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelPickFolder.Visible = false;
                return;
            }

            try
            {
                // Only the root entry is offered, and ButtonFinish_Click stores an empty Folder
                // whatever is picked.
                List<String> containerNames = new List<String>();
                containerNames.Add("blank - {root folder}");

                this.DropDownListFolder.DataSource = containerNames;
                this.DropDownListFolder.DataBind();

                PanelPickFolder.Visible = true;

            }
            catch (Exception error)
            {
                errmsg = error.Message;
            }

        }

        protected void ButtonFinish_Click(Object sender, EventArgs e)
        {
            try
            {
                StorageCredentialsAccountAndKey key = new StorageCredentialsAccountAndKey(
                                AccountName,
                                TxtSecretKey.Text.Trim());
                CloudStorageAccount acct = new CloudStorageAccount(key, true);
                Microsoft.WindowsAzure.StorageClient.CloudBlobClient client =
                        acct.CreateCloudBlobClient();

                // The list is fetched again so a container deleted since the test, or the
                // placeholder entry, is refused.
                var containers = client.ListContainers();

                List<String> containerNames = new List<String>();

                bool isValidContainer = false;
                foreach (var container in containers)
                {
                    if (this.DropDownListBuckets.SelectedValue == container.Name)
                    {
                        isValidContainer = true;
                        break;
                    }
                    
                }

                if (isValidContainer == false)
                {
                    errmsg = "not a valid container";
                    return;
                }

                // Without PageGSD there are no other fields to copy, so saving stops here.
                if (PageGSD == null)
                {
                    ErrorMsg.Text = "Session expired, please refresh page or login again";
                    return;
                }

                VelteZoDescriptor gsd = new VelteZoDescriptor();

                // Starts from the existing descriptor so fields this page does not edit keep their
                // values; only keys, bucket and folder are replaced.
                gsd.CopyFields(PageGSD);

                gsd.AccessKeyId = TxtAccessKey.Text.Trim();
                gsd.SecretKey = TxtSecretKey.Text.Trim();
                gsd.Bucket = this.DropDownListBuckets.SelectedValue;
                gsd.Folder = "";

                Result res = SaveGSD(gsd);

                if (res.Success == false)
                {
                    errmsg = res.Reason;
                }
            }
            catch (Exception hex)
            {
                // Exceptions here are only written to trace output; the label keeps whatever it
                // held.
                System.Diagnostics.Trace.WriteLine(hex.Message);
                return;
            }
        }
    }
}
