/*
 * Edits the cloud-storage descriptor held in PageGSD (access key, secret key, bucket and folder)
 * using an S3 client. The flow is to test the connection, which lists buckets into the drop-down,
 * then optionally create a bucket, then pick a bucket, which lists its top-level folders. Finish
 * checks the bucket again and saves a copy of the descriptor through SaveGSD.
 * HiddenFieldGoodConnection carries state across postbacks: it holds "good" after a successful
 * listing and decides whether the bucket picker is shown. Errors are reported through errmsg,
 * which reads and writes ErrorMsg.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Google.S3;
using Google.S3.Model;
using System.Diagnostics;

namespace WelreTor.StorageConfig
{
    public partial class GoogleUpdate : UpdateBasePage
    {
        //Fix the ? disappear 
        String errmsg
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
            // PageGSD is loaded on every request before anything reads it, and the bucket panel's
            // visibility is recomputed from the hidden field so the picker stays shown after a
            // successful test.
            GetPageGsd();

            RefreshPanelBucketVisibility(); 

            if (!IsPostBack)
            {
                // On first load the key boxes are filled from the saved descriptor and the base
                // page's message is shown.
                if (PageGSD != null)
                {
                    TxtAccessKey.Text = PageGSD.AccessKeyId;
                    TxtSecretKey.Text = PageGSD.SecretKey;
                }
                
                errmsg = baseErrmsg;
            }
            else
            {
                // write back the modification to the password box,
                // deal with the postback event,
                // similar to what would happen if we use ajax panel

                if (!String.IsNullOrEmpty(TxtSecretKey.Text.Trim()))
                {
                    // A password-mode TextBox renders empty after a postback, so setting the value
                    // attribute keeps the typed secret in the box.
                    TxtSecretKey.Attributes["value"] = TxtSecretKey.Text;
                }

                // Each postback starts with a cleared message, and the event handlers, which run
                // after Page_Load, set it again on failure.
                errmsg = "";

            }
        }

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

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest request = new ListBucketsRequest();
                ListBucketsResponse response = client.ListBuckets();

                List<String> bucketTextList = new List<String>();

                // Index 0 is always the "{Create New Bucket}" placeholder; the selection handler
                // treats index 0 as create-new, and Finish rejects it because no bucket has that
                // name.
                bucketTextList.Add("{Create New Bucket}");

                foreach (var b in response.Buckets)
                {
                    //value is always the same with text
                    bucketTextList.Add(b.BucketName);
                }

                DropDownListBuckets.DataSource = bucketTextList;
                DropDownListBuckets.DataBind();

                if (PageGSD != null)
                {
                    // The saved bucket is selected only if the listing contains it; otherwise the
                    // placeholder stays selected, while LabelOldBucket still shows the saved name.
                    if (DropDownListBuckets.Items.FindByValue(PageGSD.Bucket) != null)
                    {
                        DropDownListBuckets.SelectedValue = PageGSD.Bucket;
                    }
                    LabelOldBucket.Text = PageGSD.Bucket;
                }

                // Called directly to refresh the create panel and folder list for whatever bucket
                // is now selected.
                DropDownListBuckets_SelectedIndexChanged(null, null);

                HiddenFieldGoodConnection.Value = "good";
            }
            catch (Exception err)
            {
                errmsg = err.Message;
                // Any failure clears the hidden field, which hides the bucket picker.
                HiddenFieldGoodConnection.Value = "";

            }
            RefreshPanelBucketVisibility();


        }

        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            //Amazon seems not to need "/" appended at the end of the buckname to create folder.

            if (String.IsNullOrEmpty(TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Bucket Name is Empty";
            }
            else
            {
                try
                {
                    AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                    PutBucketRequest request = new PutBucketRequest();
                    request.WithBucketName(TxtNewBucket.Text.Trim());
                    // New buckets are created in the US region.
                    request.WithBucketRegion(S3Region.US);
                    PutBucketResponse response = client.PutBucket(request);

                    // refresh bucket list
                    BtnTestConnection_Click(null, null);
                    DropDownListBuckets.SelectedValue = TxtNewBucket.Text.Trim();
                    DropDownListBuckets_SelectedIndexChanged(null, null);
                }
                catch (Exception ex)
                {
                    errmsg = ex.Message;
                }
            }


        }

        protected void DropDownListBuckets_SelectedIndexChanged(object sender, EventArgs e)
        {

            // see if it list folders inside this bucket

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
                AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListObjectsRequest request = new ListObjectsRequest();
                request.WithBucketName(DropDownListBuckets.SelectedValue);
                // The "/" delimiter makes the listing return only top-level prefixes, and each has
                // its trailing slash removed, so "photos/" becomes "photos"; item 0 stands for the
                // bucket root.
                request.WithDelimiter("/");
                ListObjectsResponse response = client.ListObjects(request);

                List<String> folderlist = new List<String>();
                folderlist.Add("blank - {root folder}");
                String temp;

                foreach (var b in response.CommonPrefixes)
                {
                    temp = b;
                    if (temp.EndsWith("/"))
                    {
                        temp = temp.Substring(0, temp.Length - 1);
                    }

                    folderlist.Add(temp);
                }

                DropDownListFolder.DataSource = folderlist;
                DropDownListFolder.DataBind();

                PanelPickFolder.Visible = true;

            }


        }


        //Finish button click.
        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
               AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest request = new ListBucketsRequest();
                ListBucketsResponse response = client.ListBuckets();

                List<String> bucketTextList = new List<String>();

                bool goodBucketName = false;

                // Finish lists the buckets again and accepts the selection only if it matches an
                // existing bucket name exactly.
                foreach (var b in response.Buckets)
                {
                    if (DropDownListBuckets.SelectedValue == b.BucketName)
                    {
                        goodBucketName = true;
                        break;
                    }
                }

                if (!goodBucketName)
                {
                    errmsg = "not a valid bucket";
                    return;
                }

               
                if (PageGSD == null)
                {
                    ErrorMsg.Text = "Session expired, please refresh page or login again";
                    return;
                }

                // now the bucket should be good.
                user.VelteZoDescriptor newGsd = new user.VelteZoDescriptor();
                // The save works on a copy of PageGSD: every field other than the four set below
                // comes from CopyFields.
                newGsd.CopyFields(PageGSD);
                newGsd.AccessKeyId = TxtAccessKey.Text.Trim();
                newGsd.SecretKey = TxtSecretKey.Text.Trim();
                newGsd.Bucket = DropDownListBuckets.SelectedValue;
                // Folder index 0, the root placeholder, is stored as an empty string.
                newGsd.Folder = DropDownListFolder.SelectedIndex > 0 ? DropDownListFolder.SelectedValue : "";

                // If SaveGSD reports failure, its Reason becomes the page message.
                user.Result r = SaveGSD(newGsd);

                if (!r.Success)
                {
                    errmsg = r.Reason;
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                errmsg = ex.Message;
            }

        }
    }
}
