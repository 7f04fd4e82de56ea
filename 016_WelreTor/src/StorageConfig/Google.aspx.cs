/*
 * Wizard step that takes an S3-style access key and secret, lists the account's buckets, lets the
 * user pick or create a bucket and a top-level folder, then saves the choice on the base page and
 * redirects. State between postbacks lives in the controls: the hidden field marks a tested
 * connection, and the bucket drop-down drives both the create panel and the folder list. Each
 * handler builds a new client from the two text boxes, so the keys must stay filled in for every
 * step.
 */
using VelteZo;
using Google.S3;
using Google.S3.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web.UI.WebControls;

namespace WelreTor.StorageConfig
{
    public partial class Google : WelreTor.BasePage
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
        /// Runs before any click handler on a postback, so clearing the message here removes the
        /// last request's error while the handler that follows can still set a new one.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Keys are prefilled only on first load; on postbacks the text boxes keep what the
            // user typed.
            if (!Page.IsPostBack)
            {
                if (this.PageSignupInfo != null)
                {
                    TxtAccessKey.Text = this.PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = this.PageSignupInfo.SecretKey;
                }
            }

            // The hidden field posts back with the form, so this restores the bucket panel's
            // visibility on every request before any handler runs.
            RefreshPanelBucketVisibility();

            errmsg = "";
        }

        private void RefreshPanelBucketVisibility()
        {
            // Any non-empty value counts as a tested connection; the test handler writes "good" on
            // success and clears the field on failure.
            if (!String.IsNullOrEmpty(HiddenFieldGoodConnection.Value))
                PanelPickBucket.Visible = true;
            else
                PanelPickBucket.Visible = false;
             
        }


        /// <summary>
        /// Lists buckets with the typed keys and binds them after a create-new entry at index 0, so
        /// an account with buckets "a" and "b" yields "{Create New Bucket}", "a", "b". Any
        /// exception shows its message and clears the hidden field, which hides the bucket panel.
        /// </summary>
        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest request = new ListBucketsRequest();

                var listres = client.ListBuckets();

                List<string> bucketList = new List<string>();

                bucketList.Add("{Create New Bucket}");

                foreach(var item in listres.Buckets)
                {
                    bucketList.Add(item.BucketName);
                }

                DropDownListBuckets.DataSource = bucketList;
                DropDownListBuckets.DataBind();

                // Called directly because DataBind raises no change event; this updates the create
                // and folder panels for the newly bound selection.
                DropDownListBuckets_SelectedIndexChanged(null, null);

                HiddenFieldGoodConnection.Value = "good";
                if (PageSignupInfo != null)
                {
                    if (PageSignupInfo.Bucket != null)
                    {
                        // A saved bucket is reselected only if it is still listed; saved "b"
                        // becomes index 2 and its folders load. The inner catch drops failures of
                        // this step so the connection stays marked good.
                        if (bucketList.Contains(PageSignupInfo.Bucket))
                        {
                            try
                            {
                                DropDownListBuckets.SelectedValue = PageSignupInfo.Bucket;
                                DropDownListBuckets_SelectedIndexChanged(null, null);
                            }
                            catch (Exception) { }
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
        /// Creates the bucket in the US region, then reruns the connection test to rebind the list
        /// so the new name can be selected.
        /// </summary>
        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            // The name is trimmed first, so a name of only spaces counts as empty and no request
            // is sent.
            if (String.IsNullOrEmpty(TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Bucket Name is Empty";
                return;
            }

            try
            {
                AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                PutBucketRequest request = new PutBucketRequest();
                request.WithBucketName(TxtNewBucket.Text.Trim());
                request.WithBucketRegion(S3Region.US);

                PutBucketResponse response = client.PutBucket(request);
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
        /// panel. Any other index lists the bucket with delimiter "/" so its common prefixes are
        /// the top-level folders.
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
                AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListObjectsRequest request = new ListObjectsRequest();
                request.WithBucketName(DropDownListBuckets.SelectedValue);
                request.WithDelimiter("/");

                var listRes = client.ListObjects(request);

                List<string> folders = new List<string>();
                // Index 0 of the folder list is this root entry; ButtonFinish saves it as an empty
                // folder.
                folders.Add("blank - {root folder}");
                
                foreach(string item in listRes.CommonPrefixes)
                {
                    string title = item;

                    // Strips the one trailing delimiter, so prefix "photos/" is shown as "photos".
                    if (title.EndsWith("/"))
                        title = title.Substring(0, title.Length - 1);

                    folders.Add(title);
                }

                DropDownListFolder.DataSource = folders;
                DropDownListFolder.DataBind();

                PanelPickFolder.Visible = true;
            }
        }

        /// <summary>
        /// Confirms against a fresh listing that the selected bucket exists, then saves keys,
        /// bucket and folder as the page's signup info, marks storage ready and own-account mode,
        /// and redirects.
        /// </summary>
        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                AmazonS3Client client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest request = new ListBucketsRequest();

                ListBucketsResponse listresponse = client.ListBuckets();

                List<string> bucketNames = new List<string>();

                // Set true when the selected name matches a listed bucket; if it stays false the
                // handler stops with an error and saves nothing.
                bool badBucket = false;

                foreach (var item in listresponse.Buckets)
                {
                    if (DropDownListBuckets.SelectedValue == item.BucketName)
                    {
                        badBucket = true;
                        break;
                    }
                }

                if (badBucket == false)
                {
                    errmsg = "not a valid bucket";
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

                PageStorageReady = true;
                PageSignupInfo = infotosave;

                this.PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_GSD_EndPoint");
                this.PageBYOC = true;

                if (String.IsNullOrEmpty(this.PageBYOCEndPoint))
                {
                    errmsg = "GSD_EndPoint is null";
                }

                // Response.Redirect ends the request by throwing ThreadAbortException, so the
                // catch below also runs on a normal redirect and only traces it.
                Response.Redirect(StorageConfigNextPage);
            }
            catch (Exception err)
            {
                // Errors reach only the trace output; the user gets no message from this handler.
                System.Diagnostics.Trace.WriteLine(err.Message);
            }
        }
    }
}
