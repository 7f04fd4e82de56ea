/*
 * Runs the same bucket-and-folder wizard as the Amazon page, but against an S3-compatible service
 * at an access point the user types in. Every client comes from GetS3CloneClient. That method
 * turns the access-point text into a protocol and service URL; when the text is empty it sets an
 * error and returns null. Unlike the Amazon page, it lists buckets whose names contain dots and
 * always creates new buckets with the US region. Finish also saves the access point as AuthUrl,
 * marks the signup as bring-your-own with PageBYOC, and reads a separate endpoint setting before
 * redirecting.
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
    public partial class AmazonS3Others : BasePage
    {
        /// <summary>
        /// Page_Load clears this label on each request, so only messages set during the current
        /// postback are shown.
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
            // Keys are prefilled only on first load, and only when signup info is already stored;
            // the access point is not prefilled.
            if (!Page.IsPostBack)
            {
                if (PageSignupInfo != null)
                {
                    TxtAccessKey.Text = PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = PageSignupInfo.SecretKey;
                }
            }

            // Runs before the event handlers, which call it again once they change
            // HiddenFieldGoodConnection.
            RefreshPanelBucketVisibility();
            errmsg = "";
        }

        /// <summary>
        /// Only the bucket panel is handled here; the create and folder panels keep whatever the
        /// handlers last set.
        /// </summary>
        private void RefreshPanelBucketVisibility()
        {
            if (!String.IsNullOrEmpty(HiddenFieldGoodConnection.Value))
            {
                PanelPickBucket.Visible = true;
            }
            else
            {
                PanelPickBucket.Visible = false;
            }
        }


        /// <summary>
        /// Returns null, with the localized "missing access point" text in ErrorMsg, when the box
        /// is empty; every caller has to allow for a null result.
        /// </summary>
        private AmazonS3Client GetS3CloneClient()
        {
            AmazonS3Config conf = new AmazonS3Config();

            if (String.IsNullOrEmpty(TextBoxAccessPoint.Text))
            {
                ErrorMsg.Text = LocMisAccPoi.Text;
                return null;
            }

            string pointText = TextBoxAccessPoint.Text.Trim();

            if (pointText.ToLower().StartsWith("https://"))
            {
                conf.WithCommunicationProtocol(Protocol.HTTPS);
                conf.WithServiceURL(pointText.Substring(8));
            }
            else if (pointText.ToLower().StartsWith("http://"))
            {
                conf.WithCommunicationProtocol(Protocol.HTTP);
                conf.WithServiceURL(pointText.Substring(7));
            }
            else
            {
                // Text with no scheme is treated as plain HTTP and passed on unchanged.
                conf.WithCommunicationProtocol(Protocol.HTTP);
                conf.WithServiceURL(pointText);
            }

            AmazonS3Client s3CloneClient = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim(), conf);
            return s3CloneClient;
        }

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                AmazonS3Client s3Client = GetS3CloneClient();
                // A null client means no access point was given, so the connection is marked as
                // not good and the bucket panel is hidden.
                if (s3Client == null)
                {
                    HiddenFieldGoodConnection.Value = "";
                    RefreshPanelBucketVisibility();
                    return;
                }
                ListBucketsRequest listRequest = new ListBucketsRequest();

                ListBucketsResponse S3BucketsListInstance = s3Client.ListBuckets();

                List<string> buckets = new List<string>();
                buckets.Add("{Create New Bucket}");

                // No names are filtered here, so dotted bucket names appear in the list.
                foreach (S3Bucket bucketInstance in S3BucketsListInstance.Buckets)
                {
                    buckets.Add(bucketInstance.BucketName);
                }

                DropDownListBuckets.DataSource = buckets;
                DropDownListBuckets.DataBind();

                // The list has just been rebound at index 0, so this shows the create panel and
                // hides the folder panel.
                DropDownListBuckets_SelectedIndexChanged(null, null);
                HiddenFieldGoodConnection.Value = "good";

                if (PageSignupInfo != null)
                {
                    if (PageSignupInfo.Bucket != null)
                    {
                        if (buckets.Contains(PageSignupInfo.Bucket))
                        {
                            // A failure to restore the saved bucket is ignored, so the connection
                            // still counts as good.
                            try
                            {
                                DropDownListBuckets.SelectedValue = PageSignupInfo.Bucket;
                                DropDownListBuckets_SelectedIndexChanged(null, null);
                            }
                            catch(Exception)
                            { }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                errmsg = err.Message;
                // Clearing the flag hides the bucket panel in the refresh below.
                HiddenFieldGoodConnection.Value = "";
            }

            RefreshPanelBucketVisibility();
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
                AmazonS3Client s3Client = GetS3CloneClient();

                Amazon.S3.Model.PutBucketRequest putBucketParams = new Amazon.S3.Model.PutBucketRequest();
                putBucketParams.WithBucketName(TxtNewBucket.Text.Trim());
                // The region is always US here; this page offers no region choice.
                putBucketParams.WithBucketRegion(S3Region.US);



                Amazon.S3.Model.PutBucketResponse putBucketResponse = s3Client.PutBucket(putBucketParams);
                // The repeated test rebinds the bucket list with the new bucket in it before it is
                // selected and its folders are listed.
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

            AmazonS3Client s3Client = GetS3CloneClient();
            // A null client leaves the folder panel hidden; GetS3CloneClient has already set the
            // error text.
            if (s3Client == null)
            {
                PanelPickFolder.Visible = false;
                return;
            }
            ListObjectsRequest request = new ListObjectsRequest();

            request.WithBucketName(DropDownListBuckets.SelectedValue).WithDelimiter("/");

            ListObjectsResponse response;
            // Only the listing call is guarded, so a failure keeps the folder panel hidden and
            // leaves the list from the previous bucket bound.
            try
            {
                response = s3Client.ListObjects(request);
            }
            catch (Exception err)
            {
                errmsg = err.Message;
                PanelPickFolder.Visible = false;
                return;
            }

            List<string> folders = new List<string>();
            folders.Add("blank - {root folder}");

            foreach (string commonPrefix in response.CommonPrefixes)
            {
                string folder = commonPrefix;

                // Drops the trailing delimiter, so the prefix "photos/" is shown as "photos".
                if (folder.EndsWith("/"))
                {
                    folder = folder.Substring(0, folder.Length - 1);
                }

                folders.Add(folder);
            }

            DropDownListFolder.DataSource = folders;
            DropDownListFolder.DataBind();

            PanelPickFolder.Visible = true;
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                AmazonS3Client s3Client = GetS3CloneClient();
                ListBucketsRequest listRequest = new ListBucketsRequest();

                ListBucketsResponse S3BucketsListInstance = s3Client.ListBuckets();

                List<string> buckets = new List<string>();

                bool foundIt = false;
                // The bucket is checked against a live listing; the "{Create New Bucket}"
                // placeholder at index 0 is never an existing bucket, so it ends in "not a valid
                // bucket".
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

                // The root-folder entry at index 0 is saved as an empty folder.
                if (DropDownListFolder.SelectedIndex == 0)
                {
                    info.Folder = "";
                }
                else
                {
                    info.Folder = DropDownListFolder.SelectedValue;
                }

                info.BringOwnAccount = true;
                // The access point is saved as typed (trimmed), scheme included, not as the parsed
                // service URL.
                info.AuthUrl = this.TextBoxAccessPoint.Text.Trim();

                PageStorageReady = true;
                PageSignupInfo = info;
                PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_S3CLONE_EndPoint");

                PageBYOC = true;
                // The missing-endpoint message is set, but the redirect below still runs.
                if (String.IsNullOrEmpty(PageBYOCEndPoint))
                {
                    errmsg = "S3Clone_EndPoint is null";
                }

                Response.Redirect(StorageConfigNextPage);
            }
            catch (Exception errs)
            {
                // Exceptions here are only traced and are not shown to the user.
                System.Diagnostics.Trace.WriteLine(errs.Message);
            }
        }

        
    }
}
