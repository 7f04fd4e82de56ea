/*
 * Edits the stored credentials of an Atmos storage descriptor. The page loads the current
 * descriptor and tests a subtenant, user id and secret against the endpoint. On Finish it saves a
 * descriptor with the new values through SaveGSD. The Atmos values travel in S3-shaped fields:
 * subtenant in AccessKeyId, user id in Bucket, endpoint in AuthUrl or AccessPoint. GetPageGsd runs
 * at the start of every request, before anything reads PageGSD.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Configuration;
using System.Diagnostics;

using user;
using VelteZo;

namespace WelreTor.StorageConfig
{
    public partial class Atmos2Update : UpdateBasePage
    {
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
            GetPageGsd();
            if (!Page.IsPostBack)
            {
                if (PageSignupInfo != null)
                {
                    TxtSubtenant.Text = PageSignupInfo.AccessKeyId;
                    TxtSecretKey.Text = PageSignupInfo.SecretKey;
                    TxtUID.Text = PageSignupInfo.Bucket;
                    TextBoxEndPoint.Text = PageSignupInfo.AuthUrl;
                }
                // First load shows baseErrmsg from the base page; postbacks start with an empty
                // message.
                errmsg = baseErrmsg;

            }
            else
            {
                if (!String.IsNullOrEmpty(TxtSecretKey.Text.Trim()))
                {
                    TxtSecretKey.Attributes["value"] = TxtSecretKey.Text;
                }
                errmsg = "";
            }

            RefreshPanelBucketVisibility();


            if (String.IsNullOrEmpty(PageStorageProvider) == false)
            {
                LabelStorage.Text = PageStorageProvider;
                LabelStorage1.Text = PageStorageProvider;
            }

            // Only an Unknown flavor lets the user type the endpoint and sets the storage image.
            if (Flavor == AtmosFlavor.Unknown)
            {
                PanelEndPoint.Visible = true;
                ImageStorage.ImageUrl = "~/StorageConfig/images/atmos2.png";
            }
            else
            {
                PanelEndPoint.Visible = false;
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

            // Only the exact value "good" shows the folder panel, and nothing here hides it again.
            if (HiddenFieldGoodConnection.Value == "good")
            {
                PanelPickFolder.Visible = true;
            }
        }

        private AtmosFlavor Flavor
        {
            get
            {
                // Request.Params searches the query string, form, cookies and server variables. A
                // missing value or an unmatched name such as "xyz" makes Enum.Parse throw, which
                // yields Unknown.
                String flavorStr = this.Request.Params["f"];
                try
                {
                    return (AtmosFlavor)System.Enum.Parse(typeof(AtmosFlavor), flavorStr, true);
                }
                catch (Exception)
                {
                    return AtmosFlavor.Unknown;
                }
            }
        }

    

        protected void BtnTestConnection_Click(object sender, EventArgs e)
        {
            try
            {
                EsuApiLib.EsuApi atmosApiClientLight = TestEsuApiEndpoint();

                EsuApiLib.ServiceInformation info = atmosApiClientLight.GetServiceInformation();

                // A reply with service information is what marks the connection good.
                LabelServiceInfo.Text = info.AtmosVersion;

                HiddenFieldGoodConnection.Value = "good";
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
                HiddenFieldGoodConnection.Value = "";
                LabelServiceInfo.Text = "";
            }

            RefreshPanelBucketVisibility();
            // The full token is the subtenant and user id joined by a slash, e.g. "sub1/app1", and
            // is shown even after a failed test.
            LabelFullTokenId.Text = TxtSubtenant.Text.Trim() + "/" + TxtUID.Text.Trim();
        }

        private EsuApiLib.EsuApi TestEsuApiEndpoint()
        {
            // The endpoint must be an absolute URI; a bare host name with no scheme throws
            // UriFormatException. Only host and port are passed on, and the port is the scheme
            // default when none is given, e.g. 443 for https.
            Uri uriFormat = new Uri(TextBoxEndPoint.Text.Trim());
            EsuApiLib.EsuApi atmosApiClient = new EsuApiLib.Rest.EsuRestApi(uriFormat.Host, uriFormat.Port, TxtSubtenant.Text.Trim() + "/" + TxtUID.Text.Trim(), TxtSecretKey.Text.Trim());

            EsuApiLib.MetadataTag metadataTag = new EsuApiLib.MetadataTag("", true);
            // Makes one tag-listing request with the credentials before the client is returned, so
            // a failure reaches the caller's catch.
            EsuApiLib.MetadataTags metaDataTags = atmosApiClient.GetListableTags(metadataTag);

            return atmosApiClient;
        }

        protected void BtnCreateBucket_Click(object sender, EventArgs e)
        {

        }

        protected void DropDownListBuckets_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        protected void ButtonFinish_Click(object sender, EventArgs e)
        {
            try
            {
                // The endpoint is tested again first, so wrong settings throw and nothing is
                // saved.
                TestEsuApiEndpoint();

                if (PageGSD == null)
                {
                    ErrorMsg.Text = "Session expired, please refresh page or login again";
                    return;
                }

                user.VelteZoDescriptor gsd = new user.VelteZoDescriptor();
                // The new descriptor starts from PageGSD through CopyFields. Its credential,
                // bucket, folder and access point fields are then overwritten.
                gsd.CopyFields(PageGSD);

                gsd.AccessKeyId = TxtSubtenant.Text.Trim();
                gsd.SecretKey = TxtSecretKey.Text.Trim();

                gsd.Bucket = TxtUID.Text.Trim();
                // The folder is always saved empty on this page.
                gsd.Folder = "";
                gsd.AccessPoint = TextBoxEndPoint.Text.Trim();

                user.Result result = SaveGSD(gsd);
                // A failed save shows its reason; a successful one shows no message.
                if (result.Success == false)
                {
                    errmsg = result.Reason;
                }
                
            }
            catch (Exception ex)
            {
                // Exceptions, including a failed endpoint test, are only written to the trace.
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }
    }
}
