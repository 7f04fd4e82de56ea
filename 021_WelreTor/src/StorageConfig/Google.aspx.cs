/*
 * Connects the user's own storage account in steps: check the access and secret keys by listing
 * buckets, pick or create a bucket, pick a top-level folder, and then save the choice. State
 * between postbacks lives in controls. HiddenFieldGoodConnection is non-empty only after a listing
 * succeeded, and it decides whether the bucket panel shows. Each storage call builds a new client
 * from the current textbox keys. ButtonFinish_Click lists buckets again and accepts the selected
 * bucket only if that listing contains it. It then builds a VelteZo.SignupInfo, sets the base
 * page's storage properties and redirects to StorageConfigNextPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Google.S3;
using Google.S3.Model;

using System.Data.SqlClient;

using System.Diagnostics;


namespace WelreTor.StorageConfig
{
    public partial class Google : BasePage
    {
        /// <summary>
        /// Routes messages to the ErrorMsg label.
        /// </summary>
        private string errmsg
        {
            get { return ErrorMsg.Text; }
            set { ErrorMsg.Text = value; }
        }
    
        protected void Page_Load(object sender, EventArgs e)
        {
            // On first load, previously saved credentials are copied into the key fields.
            if (Page.IsPostBack == false)
            {
                if (PageSignupInfo != null)
                {
                    TxtAccessKey.Text = PageSignupInfo.AccessKeyId; 
                    TxtSecretKey.Text = PageSignupInfo.SecretKey;
                }
            }
            else
            {
                if (string.IsNullOrEmpty( TxtSecretKey.Text.Trim() ) == false)
                {
                    // Writes the posted secret key into the field's rendered value attribute so it
                    // is sent back filled on the next response.
                    TxtSecretKey.Attributes["value"] = this.TxtSecretKey.Text;
                }
            }
            
            // Page_Load runs before the click handlers, which may change the hidden flag or set
            // errmsg afterward. This is why BtnTestConnection_Click refreshes visibility again.
            RefreshPanelBucketVisibility();
            errmsg = ""; 
        }

        void RefreshPanelBucketVisibility()
        {
            // Any non-empty value counts as a good connection.
            if (string.IsNullOrEmpty(HiddenFieldGoodConnection.Value) == false)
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

                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest listRequest = new ListBucketsRequest();
                ListBucketsResponse listResponse = s3Client.ListBuckets();

                List<string> listBucket = new List<string>(); 
                // Index 0 is a placeholder; DropDownListBuckets_SelectedIndexChanged treats index
                // 0 as "create a new bucket" rather than as a bucket name.
                listBucket.Add("{Create New Bucket}");

                foreach (S3Bucket bucket in listResponse.Buckets)
                {
                    listBucket.Add( bucket.BucketName );                
                }

                DropDownListBuckets.DataSource = listBucket; 
                DropDownListBuckets.DataBind();


                // Called directly with nulls so the create and folder panels match whatever is
                // selected after rebinding.
                this.DropDownListBuckets_SelectedIndexChanged(null, null);

                // Set only after the listing and binding succeeded; the catch clears it, so a
                // failed test hides the bucket panel.
                HiddenFieldGoodConnection.Value = "good";


                // updating from page setting
                if (PageSignupInfo != null)
                {
                    if (PageSignupInfo.Bucket != null)
                    {
                        // Preselects the saved bucket only when the fresh listing contains it,
                        // then reloads its folders.
                        if (listBucket.Contains(PageSignupInfo.Bucket) == true)
                        {
                            try
                            {
                                DropDownListBuckets.SelectedValue = PageSignupInfo.Bucket;
                                DropDownListBuckets_SelectedIndexChanged(null, null); 
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
               


            }
            catch (Exception err)
            {
                errmsg = err.Message;
                HiddenFieldGoodConnection.Value = ""; 
            }
            // Runs after success or failure so the panel follows the flag.
            RefreshPanelBucketVisibility(); 
        }

        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {
            // An empty or whitespace-only name is rejected before any storage call.
            if (string.IsNullOrEmpty(TxtNewBucket.Text.Trim()) == true)
            {
                errmsg = "Error: Bucket Name is Empty";
                return;
            }
            try
            {
                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                PutBucketRequest putrequest = new PutBucketRequest();
                putrequest.WithBucketName(TxtNewBucket.Text.Trim());
                putrequest.WithBucketRegion(S3Region.US);

                PutBucketResponse listResponse = s3Client.PutBucket(putrequest);


                // Relists buckets through the test handler so the new bucket is in the dropdown,
                // then selects it. If it is missing, SelectedValue throws and the message is
                // shown.
                BtnTestConnection_Click(null, null);

                DropDownListBuckets.SelectedValue = TxtNewBucket.Text.Trim();
                DropDownListBuckets_SelectedIndexChanged(null, null); 

            }
            catch (Exception err)
            {
                errmsg = err.Message;
            }

        }

        protected void DropDownListBuckets_SelectedIndexChanged(object sender, EventArgs e)
        {
            
            // Index 0 is the create placeholder: it shows the create panel and, below, hides the
            // folder panel.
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

                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                ListObjectsRequest request = new ListObjectsRequest();
                request.WithBucketName(DropDownListBuckets.SelectedValue);
                // With "/" as delimiter and no prefix, CommonPrefixes holds only top-level folder
                // names such as "photos/", shown as "photos".
                request.WithDelimiter("/");
                ListObjectsResponse response = s3Client.ListObjects(request);

                
                List<string> list = new List<string>(); 
                // Index 0 stands for the bucket root; ButtonFinish_Click saves it as an empty
                // Folder.
                list.Add("blank - {root folder}");
                foreach (string prefix in response.CommonPrefixes)
                {
                    string visible = prefix; 
                    if (visible.EndsWith("/"))
                        visible = visible.Substring(0, visible.Length - 1); 
                    list.Add(visible);
                    
                }

                DropDownListFolder.DataSource = list;
                DropDownListFolder.DataBind();

                PanelPickFolder.Visible = true; 
                
            }
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {

                // The posted dropdown value is checked against a fresh listing made with the
                // current keys, so only a bucket those keys can list is saved.
                AmazonS3Client s3Client = new AmazonS3Client(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
                ListBucketsRequest listRequest = new ListBucketsRequest();
                ListBucketsResponse listResponse = s3Client.ListBuckets();


                //Check Signup. Avoid Injection
                List<string> listBucket = new List<string>();

                bool fFind = false;
                foreach (S3Bucket bucket in listResponse.Buckets)
                {

                    if (DropDownListBuckets.SelectedValue == bucket.BucketName)
                    {
                        fFind = true;
                        break; 
                    }
                }

                if (fFind == false)
                {
                    errmsg = "not a valid bucket"; 
                    return; 
                }

                VelteZo.SignupInfo info = new VelteZo.SignupInfo();


                info.AccessKeyId = TxtAccessKey.Text.Trim();
                info.SecretKey = TxtSecretKey.Text.Trim();

                info.Bucket = DropDownListBuckets.SelectedValue;

                if (DropDownListFolder.SelectedIndex == 0)
                    info.Folder = ""; 
                else
                    info.Folder = DropDownListFolder.SelectedValue;

                info.BringOwnAccount = true;

                
                // These base page properties carry the finished configuration to the next step,
                // together with the endpoint read from the "BYOC_GSD_EndPoint" setting.
                this.PageStorageReady = true; 
                this.PageSignupInfo = info;

                PageBYOCEndPoint = VelteZo.Utils.GetTallanorSetting("BYOC_GSD_EndPoint");
                PageBYOC = true;

                if (string.IsNullOrEmpty(PageBYOCEndPoint) == true)
                    errmsg = "GSD_EndPoint is null"; 




                this.Response.Redirect(this.StorageConfigNextPage); 


            }
            catch (Exception err)
            {
                // Errors here, including failed storage calls, go only to the trace output; errmsg
                // is not set.
                System.Diagnostics.Trace.WriteLine(err.Message);
            }


        }
    }
}
