/*
 * Walks through connecting to an S3-compatible service at an access point the user types in.
 * Testing the keys lists the buckets; the user then picks or creates a bucket and picks a
 * top-level folder. Finish stores the choice in PageSignupInfo and goes to the next page. Every
 * service call builds a fresh client from the current text boxes through GetS3CloneClient.
 * HiddenFieldGoodConnection carries the last test result across postbacks and decides whether the
 * bucket panel shows. In both drop-downs index 0 is a placeholder: create-a-bucket for buckets,
 * the root for folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Diagnostics;

using VelteZo;

using user;

namespace WelreTor.StorageConfig
{
    public partial class AmazonS3Others : BasePage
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
                if (PageSignupInfo != null)
                {
                    TxtAccessKey.Text = PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = PageSignupInfo.SecretKey;
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(TxtSecretKey.Text.Trim()))
                {
                    // Copies the posted secret into the rendered value attribute so the box still
                    // holds it after the postback.
                    TxtSecretKey.Attributes["value"] = TxtSecretKey.Text;
                }
            }

            // Visibility is worked out again on each request from the hidden field, not kept from
            // the last render.
            RefreshPanelBucketVisibility();
            // Event handlers run after Load, so this clears only stale text; messages set by this
            // request's handler still appear.
            errmsg = "";
        }

        private void RefreshPanelBucketVisibility()
        {
            // Any non-empty value counts as a good connection. BtnTestConnection_Click sets "good"
            // on success and "" on failure.
            if (!String.IsNullOrEmpty(HiddenFieldGoodConnection.Value))
            {
                PanelPickBucket.Visible = true;
            }
            else
            {
                PanelPickBucket.Visible = false;
            }
        }

        private Amazon.S3.AmazonS3Client GetS3CloneClient()
        {
            Amazon.S3.AmazonS3Config config = new Amazon.S3.AmazonS3Config();
            
            // Without an access point no client is built; the message is set and callers receive
            // null.
            if (String.IsNullOrEmpty(TextBoxAccessPoint.Text))
            {
                ErrorMsg.Text = "Missing Access Point";
                return null;
            }

            String accessPoint = TextBoxAccessPoint.Text.Trim();

            if (accessPoint.ToLower().StartsWith("https://"))
            {
                config.WithCommunicationProtocol(Amazon.S3.Model.Protocol.HTTPS);
                config.WithServiceURL(accessPoint.Substring(8));
            }
            else if (accessPoint.ToLower().StartsWith("http://"))
            {
                config.WithCommunicationProtocol(Amazon.S3.Model.Protocol.HTTP);
                config.WithServiceURL(accessPoint.Substring(7));
            }
            else
            {
                config.WithCommunicationProtocol(Amazon.S3.Model.Protocol.HTTP);
                config.WithServiceURL(accessPoint);
            }

            Amazon.S3.AmazonS3Client client = new Amazon.S3.AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim(), config);

            return client;
        }

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                Amazon.S3.AmazonS3Client client = GetS3CloneClient();

                Amazon.S3.Model.ListBucketsRequest req = new Amazon.S3.Model.ListBucketsRequest();
                Amazon.S3.Model.ListBucketsResponse response = client.ListBuckets();

                List<String> buckets = new List<String>();
                // The placeholder takes index 0, which DropDownListBuckets_SelectedIndexChanged
                // reads as a request to create a bucket.
                buckets.Add("{Create New Bucket}");
                foreach (Amazon.S3.Model.S3Bucket bucket in response.Buckets)
                {
                    buckets.Add(bucket.BucketName);
                }


                DropDownListBuckets.DataSource = buckets;
                DropDownListBuckets.DataBind();
                // Refreshes the create and folder panels for whatever is selected after the
                // rebind.
                DropDownListBuckets_SelectedIndexChanged(null, null);

                HiddenFieldGoodConnection.Value = "good";

                if (PageSignupInfo != null)
                {
                    if (PageSignupInfo.Bucket != null)
                    {
                        // A saved bucket is preselected only if it is in the list, since setting
                        // SelectedValue to a missing item throws. The inner catch keeps a failed
                        // folder listing from undoing the good connection.
                        if (buckets.Contains(PageSignupInfo.Bucket) == true)
                        {
                            try
                            {
                                DropDownListBuckets.SelectedValue = PageSignupInfo.Bucket;
                                DropDownListBuckets_SelectedIndexChanged(null, null);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                // Clearing the flag hides the bucket panel on the refresh below.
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
                Amazon.S3.AmazonS3Client client = GetS3CloneClient();

                Amazon.S3.Model.PutBucketRequest req = new Amazon.S3.Model.PutBucketRequest();
                req.WithBucketName(TxtNewBucket.Text.Trim());
                // New buckets are always made in the US region, whatever the access point.
                req.WithBucketRegion(Amazon.S3.Model.S3Region.US);
                Amazon.S3.Model.PutBucketResponse response = client.PutBucket(req);

                // Re-running the test rebinds the list so the new bucket can be selected. If it is
                // missing, setting SelectedValue throws and the catch shows the message.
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
                PanelPickFolder.Visible = false;
            }
            else
            {
                Amazon.S3.AmazonS3Client client = GetS3CloneClient();
                // Without an access point, the folder panel keeps its earlier visibility and
                // GetS3CloneClient's message stands.
                if (client == null)
                    return;

                Amazon.S3.Model.ListObjectsRequest req = new Amazon.S3.Model.ListObjectsRequest();
                req.WithBucketName(DropDownListBuckets.SelectedValue);
                // With "/" as delimiter, the listing returns top-level prefixes such as "photos/".
                // These are shown without the trailing slash, as "photos".
                req.WithDelimiter("/");

                Amazon.S3.Model.ListObjectsResponse response = client.ListObjects(req);

                List<String> folders = new List<String>();
                // Index 0 stands for the bucket root; ButtonFinish_Click saves it as an empty
                // folder.
                folders.Add("blank - {root folder}");

                foreach (String folder in response.CommonPrefixes)
                {
                    String ntFolder = folder;

                    if (ntFolder.EndsWith("/"))
                    {
                        ntFolder = ntFolder.Substring(0, ntFolder.Length-1);

                    }
                    folders.Add(ntFolder);
                }

                DropDownListFolder.DataSource = folders;
                DropDownListFolder.DataBind();


                PanelPickFolder.Visible = true;
            }
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                Amazon.S3.AmazonS3Client client = GetS3CloneClient();

                Amazon.S3.Model.ListBucketsRequest req = new Amazon.S3.Model.ListBucketsRequest();
                // Buckets are listed again, so the chosen name must exactly match a bucket the
                // service reports now.
                Amazon.S3.Model.ListBucketsResponse response = client.ListBuckets();

                List<String> buckets = new List<String>();

                Boolean found = false;
                foreach (Amazon.S3.Model.S3Bucket bucket in response.Buckets)
                {
                    if (DropDownListBuckets.SelectedValue == bucket.BucketName)
                    {
                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    errmsg = "not a valid bucket";
                    return;
                }
                


                VelteZo.SignupInfo signupInfo = new VelteZo.SignupInfo();
                signupInfo.AccessKeyId = TxtAccessKey.Text.Trim();
                signupInfo.SecretKey = TxtSecretKey.Text.Trim();
                signupInfo.Bucket = DropDownListBuckets.SelectedValue;

                if (DropDownListFolder.SelectedIndex == 0)
                {
                    signupInfo.Folder = "";
                }
                else
                {
                    signupInfo.Folder = DropDownListFolder.SelectedValue;
                }
 
                // AuthUrl keeps the access point as typed, scheme included, unlike the service URL
                // built for the client.
                signupInfo.BringOwnAccount = true;
                signupInfo.AuthUrl = TextBoxAccessPoint.Text.Trim();

                // These page values are set before the endpoint check, so they stay set even when
                // that check stops the redirect.
                PageStorageReady = true;
                PageSignupInfo = signupInfo;

                // The endpoint comes from a named setting; an empty value stops here with a
                // message.
                PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_S3CLONE_EndPoint");
                PageBYOC = true;

                if (String.IsNullOrEmpty(PageBYOCEndPoint) == true)
                {
                    errmsg = "S3Clone_EndPoint is null";
                    return;
                }

                // Response.Redirect ends the request by throwing a ThreadAbortException. The catch
                // below writes it to the trace, then the runtime rethrows it.
                Response.Redirect(StorageConfigNextPage);

            }
            catch (Exception ex)
            {
                // Errors in this handler go only to the trace output; ErrorMsg is not updated.
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }

        }
    }
}
