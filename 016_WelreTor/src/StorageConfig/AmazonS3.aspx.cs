/*
 * Walks a user through linking their own Amazon S3 account. "Test connection" lists the account's
 * buckets, picking a bucket lists its top-level folders, and "finish" saves the choice and moves
 * to the next page. Every handler builds a new client from the trimmed key text boxes, so the keys
 * are read from the form on each postback. HiddenFieldGoodConnection carries the result of the
 * last test across postbacks and decides whether the bucket panel shows. In both drop-downs, index
 * 0 is a placeholder: "create a new bucket" in the bucket list and the root folder in the folder
 * list. Finish checks the bucket against a live listing before it writes a SignupInfo into the
 * page's storage properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VelteZo;

using Amazon.S3;
using Amazon.S3.Model;

namespace WelreTor.StorageConfig
{
    public partial class AmazonS3 : BasePage
    {
        /// <summary>
        /// True when the last bucket listing left out at least one name containing a dot; false
        /// until a test connection has stored a value in ViewState.
        /// </summary>
        public bool SawDotName
        {
            get
            {
                if (ViewState["SawDotName"] == null)
                {
                    return false;
                }
                return (bool)ViewState["SawDotName"];
            }
        }

        /// <summary>
        /// Page_Load clears this label on every request, so a message only lasts for the postback
        /// that set it.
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

        protected void Page_Load(object sender, EventArgs e)
        {
            // Keys are prefilled from saved signup info only on first load; on postbacks the boxes
            // keep whatever the user typed.
            if (!Page.IsPostBack)
            {
                if (PageSignupInfo != null)
                {
                    TxtAccessKey.Text = PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = PageSignupInfo.SecretKey;
                }
            }

            // Page_Load runs before control event handlers, so this reflects the state left by the
            // previous postback; the handlers adjust it again afterwards.
            RefreshPanelVisibility();
            errmsg = "";
        }

        private void RefreshPanelVisibility()
        {
            // Any non-empty value counts as a good connection; BtnTestConnection_Click writes
            // "good" on success and clears it on failure.
            if (!String.IsNullOrEmpty(HiddenFieldGoodConnection.Value))
            {
                PanelPickBucket.Visible = true;
            }
            else
            {
                PanelPickBucket.Visible = false;
            }

            if (DropDownListBuckets.SelectedIndex != 0) // selection was zero it means we should show create new bucket
            {
                PanelPickFolder.Visible = true;
            }
            else
            {
                PanelPickFolder.Visible = false;
            }

            // The folder drop-down panel is hidden on every refresh; no handler here shows it.
            PanelFolderDropDown.Visible = false;
        }

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                // Bad keys are not caught here; the failure shows up as an exception from
                // ListBuckets and is handled by the catch below.
                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest listRequest = new ListBucketsRequest();

                ListBucketsResponse S3BucketsListInstance = s3Client.ListBuckets();

                List<string> buckets = new List<string>();
                // Index 0 is the "create new bucket" choice, so real buckets start at index 1.
                buckets.Add("{Create New Bucket}");

                bool sawDotName = false;
                foreach (S3Bucket bucketInstance in S3BucketsListInstance.Buckets)
                {
                    // Names with a dot are flagged rather than listed. For example, buckets "logs"
                    // and "my.site" give the list {Create New Bucket}, logs, with SawDotName true.
                    if (bucketInstance.BucketName.Contains("."))
                    {
                        sawDotName = true;
                    }
                    else
                    {
                        buckets.Add(bucketInstance.BucketName);
                    }
                }
                ViewState["SawDotName"] = sawDotName;

                DropDownListBuckets.DataSource = buckets;
                DropDownListBuckets.DataBind();

                // Right after DataBind the selection is index 0, so this shows the create panel
                // and hides the folder panel.
                DropDownListBuckets_SelectedIndexChanged(null, null);
                HiddenFieldGoodConnection.Value = "good";

                if (PageSignupInfo != null)
                {
                    if (PageSignupInfo.Bucket != null)
                    {
                        // The stored bucket is reselected only if it appears in the list. A saved
                        // name containing a dot was filtered out above, so it is not restored.
                        if (buckets.Contains(PageSignupInfo.Bucket))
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
                // Clearing the flag makes the refresh below hide the bucket panel.
                HiddenFieldGoodConnection.Value = "";
            }

            // Needed because Page_Load's refresh ran before this handler changed the connection
            // state.
            RefreshPanelVisibility();
        }

        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Bucket Name is Empty";
                return;
            }
            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                Amazon.S3.Model.PutBucketRequest putBucketParams = new Amazon.S3.Model.PutBucketRequest();
                putBucketParams.WithBucketName(TxtNewBucket.Text.Trim());

                // US is used when no other region radio button is checked; RadioButtonUS itself is
                // never read.
                Amazon.S3.Model.S3Region selectedRegion = S3Region.US;
                if (RadioButtonSFO.Checked)
                {
                    selectedRegion = S3Region.SFO;
                }
                else if (RadioButtonEU.Checked)
                {
                    selectedRegion = S3Region.EU;
                }
                else if (RadioButtonAPS1.Checked)
                {
                    selectedRegion = S3Region.APS1;
                }
                else if (RadioButtonAPN1.Checked)
                {
                    selectedRegion = S3Region.APN1;
                }

                putBucketParams.WithBucketRegion(selectedRegion);
                Amazon.S3.Model.PutBucketResponse putBucketResponse = s3Client.PutBucket(putBucketParams);
                // Re-listing brings the new bucket into the drop-down, so it can then be selected
                // and have its folders loaded. If the new name contains a dot, it is filtered out
                // of the list, selecting it fails, and the catch shows that message.
                BtnTestConnection_Click(null, null);
                DropDownListBuckets.SelectedValue = TxtNewBucket.Text.Trim();
                DropDownListBuckets_SelectedIndexChanged(null, null);
            }
            catch (Exception err)
            {
                errmsg = err.Message;
            }
        }

        protected void DropDownListBuckets_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (DropDownListBuckets.SelectedIndex == 0) // create new bucket
            {
                PanelCreateBucket.Visible = true;
            }
            else
            {
                PanelCreateBucket.Visible = false;
            }

            if (DropDownListBuckets.SelectedIndex == 0) // create new Bucket
            {
                PanelPickFolder.Visible = false;
                return;
            }

            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                ListObjectsRequest request = new ListObjectsRequest();

                // With "/" as delimiter, S3 groups keys by their first segment into
                // CommonPrefixes. For example, keys "a/1.txt", "a/b/2.txt" and "c.txt" yield only
                // the prefix "a/".
                request.WithBucketName(DropDownListBuckets.SelectedValue).WithDelimiter("/");

                ListObjectsResponse response = s3Client.ListObjects(request);

                List<string> folders = new List<string>();
                folders.Add("blank - {root folder}");

                foreach (string commonPrefix in response.CommonPrefixes)
                {
                    string folder = commonPrefix;

                    if (folder.EndsWith("/"))
                    {
                        // Trims the delimiter so the drop-down shows "a" rather than "a/".
                        folder = folder.Substring(0, folder.Length - 1);
                    }

                    folders.Add(folder);
                }

                DropDownListFolder.DataSource = folders;
                DropDownListFolder.DataBind();

                PanelPickFolder.Visible = true;
            }
            catch (Exception errr)
            {
                errmsg = errr.Message;
            }
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest listRequest = new ListBucketsRequest();

                ListBucketsResponse S3BucketsListInstance = s3Client.ListBuckets();

                List<string> buckets = new List<string>();

                bool foundIt = false;
                // Confirms that the selected bucket still exists for these keys. The "{Create New
                // Bucket}" placeholder never matches, because S3 bucket names cannot contain
                // braces, so finishing on index 0 gives "not a valid bucket".
                foreach (S3Bucket bucketInstance in S3BucketsListInstance.Buckets)
                {
                    if (DropDownListBuckets.SelectedValue == bucketInstance.BucketName)
                    {
                        foundIt = true;
                        break;
                    }
                }

                if (foundIt == false)
                {
                    errmsg = "not a valid bucket";
                    return;
                }

                SignupInfo info = new SignupInfo();
                info.AccessKeyId = this.TxtAccessKey.Text.Trim();
                info.SecretKey = this.TxtSecretKey.Text.Trim();
                info.Bucket = DropDownListBuckets.SelectedValue;

                // Index 0 is the root-folder placeholder and is stored as an empty folder.
                if (DropDownListFolder.SelectedIndex == 0)
                {
                    info.Folder = "";
                }
                else
                {
                    info.Folder = DropDownListFolder.SelectedValue;
                }

                info.BringOwnAccount = true;

                // The stored values are set before the redirect so that the next page can read
                // them.
                PageStorageReady = true;
                PageSignupInfo = info;
                PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_S3_EndPoint");

                Response.Redirect(StorageConfigNextPage);
            }
            catch (Exception errs)
            {
                // Errors here are only written to trace output; the user sees no message.
                System.Diagnostics.Trace.WriteLine(errs.Message);
            }
        }
    }
}
