/*
 * Lets the user point a storage descriptor at an OpenStack-style object store, whose kind comes
 * from the "f" request parameter through Flavor. Page_Load picks the logo and field labels for
 * that kind and, only for plain OpenStack, shows an endpoint box. GetOpenStackConnection turns the
 * entered credentials plus either a known AuthUrl value or the endpoint URL into a
 * Rackspace.CloudFiles connection. The test, create and folder steps each rebuild that connection
 * from the text boxes. After a successful test, HiddenFieldGoodConnection keeps the bucket picker
 * visible across postbacks. ButtonFinish_Click checks that the chosen container still exists, then
 * saves a copy of PageGSD with the new keys, container, folder and access point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using user;
using Rackspace.CloudFiles.Utils;
using Rackspace.CloudFiles.Domain;

namespace WelreTor.StorageConfig
{
    public partial class OpenStackUpdate : UpdateBasePage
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
        
        protected void Page_Load(Object sender, EventArgs e)
        {
            // Called before PageGSD is read below.
            GetPageGsd();

            RefreshPanelBucketVisibility();

            if (!IsPostBack)
            {
                errmsg = baseErrmsg;

                if (PageGSD!=null)
                {
                    TxtAccessKey.Text = PageGSD.AccessKeyId;
                    TxtSecretKey.Text = PageGSD.SecretKey;
                   
                }
            }
            else
            {
                // As on first load, the secret stays visible: the posted key is put back into the
                // rendered value attribute.
                if (!String.IsNullOrEmpty(TxtSecretKey.Text.Trim()))
                {
                    TxtSecretKey.Attributes["value"] = TxtSecretKey.Text;
                }

                errmsg = "";
            }

            if (!String.IsNullOrEmpty(PageStorageProvider))
            {
               LabelStorage.Text = PageStorageProvider;
               LabelStorage1.Text = PageStorageProvider;
            }

            // Plain OpenStack needs a user-entered endpoint; the named providers get only their
            // own logo and labels.
            if (Flavor == AuthUrl.OpenStack)
            {
                PanelEndPoint.Visible = true;

                // common use OpenStack logo
                ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
                
                // The saved endpoint is loaded on first view only, so edits survive postbacks.
                if (!IsPostBack)
                {
                    if (PageGSD != null)
                    {
                        TextBoxEndPoint.Text = PageGSD.AccessPoint;
                    }
                }
                
            }
            else
            {
                PanelEndPoint.Visible = false;

                switch (Flavor)
                {
                    case AuthUrl.Us:
                        ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace.png";
                        this.LabelAccessKey.Text  = "Username";
                        this.LabelSecret.Text = "API Key";
                        break;
                    case AuthUrl.Uk:
                        ImageStorage.ImageUrl = "~/StorageConfig/images/rackspace_uk.png";

                        this.LabelAccessKey.Text = "Username";
                        this.LabelSecret.Text = "API Key";
                        break;
                    case AuthUrl.HpCloud:
                        this.LabelAccessKey.Text = "Account ID";
                        this.LabelSecret.Text = "Access Key";

                        ImageStorage.ImageUrl = "~/StorageConfig/images/hpcloud.jpeg";
                        break;
                    case AuthUrl.InternapCloud:

                        this.LabelAccessKey.Text = "Username";
                        this.LabelSecret.Text = "API Key";
                        ImageStorage.ImageUrl = "~/StorageConfig/images/internap.jpg";
                        break;
                    default:
                        ImageStorage.ImageUrl = "~/StorageConfig/images/openstack.jpg";
                        break;
                }

            }
        }

        private void RefreshPanelBucketVisibility()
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

        /// <summary>
        /// Parses "f" ignoring case. A missing or unknown value falls back to AuthUrl.OpenStack, so
        /// it is handled as plain OpenStack with its endpoint box.
        /// </summary>
        private AuthUrl Flavor
        {
            get
            {
                String flavorStr = Request.Params["f"];

                try
                {
                    AuthUrl f = (AuthUrl)Enum.Parse(typeof(AuthUrl), flavorStr, true);
                    return f;
                }
                catch (Exception)
                {
                    return AuthUrl.OpenStack;
                }
            }
        }

        private Rackspace.CloudFiles.Connection GetOpenStackConnection(String accesskey, String secretkey)
        {
            // A named provider passes its "f" text on; with no "f", or one that Flavor reads as
            // OpenStack, the endpoint box text is used instead.
            String flavorStr = Request.Params["f"];
            if (flavorStr == null || Flavor == AuthUrl.OpenStack)
            { 
                flavorStr = TextBoxEndPoint.Text.Trim();
            }
           
         
            AuthUrl f;

            UserCredentials userCredentials;
            try
            {
                f = (AuthUrl)Enum.Parse(typeof(AuthUrl), flavorStr, true);
                // Create a credentials object based on your US or UK cloud
                userCredentials = new UserCredentials(accesskey, secretkey, f);
            }
            catch (Exception)
            {
                try
                {
                    Uri uri = new Uri(flavorStr);

                    userCredentials = new UserCredentials(uri, accesskey, secretkey);
                }
                catch (Exception hex)
                {
                   System.Diagnostics.Trace.WriteLine(hex.Message);
                    // In the test, create and finish handlers a null connection throws on first
                    // use and lands in their catch, while DropDownListBuckets_SelectedIndexChanged
                    // checks for null and returns.
                    return null;
                }
            }

            // Create the connection object
            Rackspace.CloudFiles.Connection conn = new Rackspace.CloudFiles.Connection(userCredentials);

            return conn;
        }

        protected void BtnTestConnection_Click(Object sender, EventArgs e)
        {
            try
            {
                // Create the connection object
                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                // A null list is treated as empty so the placeholder can still be inserted at
                // index 0.
                List<String> containerNames = conn.GetContainers();

                if (containerNames == null)
                    containerNames = new List<String>();

                containerNames.Insert(0, "{Create New Container}");

                this.DropDownListBuckets.DataSource = containerNames;
                this.DropDownListBuckets.DataBind();

                if (PageGSD != null)
                {
                    try
                    {
                        // The old bucket label is always filled. The saved container is selected
                        // only when the list contains it, so SelectedValue is not given an unknown
                        // name.
                        this.LabelOldBucket.Text = PageGSD.Bucket;

                        if (containerNames.Contains(PageGSD.Bucket))
                        {
                            this.DropDownListBuckets.SelectedValue = PageGSD.Bucket;
                        }
                    }
                    catch (Exception) { }
                }

                // Loads the folder list for the selected container; an error there is caught below
                // and clears the good-connection flag.
                DropDownListBuckets_SelectedIndexChanged(null, null);
                // Marks the connection as tested; the catch clears it so a failed test hides the
                // bucket picker again.
                HiddenFieldGoodConnection.Value = "good";

            }
            catch (Exception error)
            {
                this.errmsg = error.Message;
                HiddenFieldGoodConnection.Value = "";
            }

            RefreshPanelBucketVisibility();
        }

        protected void BtnCreateBucket_Click(Object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(TxtNewBucket.Text.Trim()))
            {
                errmsg = "Error: Container Name is Empty";
                return;
            }

            try
            {
                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                // Any failure, including a null connection, is caught and shown in the label.
                conn.CreateContainer(TxtNewBucket.Text.Trim());

                // Rerunning the test reloads the list so the new container can be selected; the
                // following call then loads its folders.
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
            if (DropDownListBuckets.SelectedIndex == 0)
            {
                PanelCreateBucket.Visible = true;
            }
            else
            {
                PanelCreateBucket.Visible = false;
            }

            // Index 0 is the create-new placeholder, which has no folders.
            if (this.DropDownListBuckets.SelectedIndex == 0)
            {
                this.PanelPickFolder.Visible = false;
                return;
            }

            // Errors from the connection or item listing are not caught in this handler; when a
            // click handler calls it, they land in that handler's catch.
            Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());
            if (conn == null)
                return;

            List<String> containerNames = conn.GetContainerItemList(DropDownListBuckets.SelectedValue);

            if (containerNames == null)
                containerNames = new List<String>();

            // Drops only the first empty name. The break is needed because changing the list while
            // enumerating it would throw on the next step.
            foreach (String str in containerNames)
            {
                if (String.IsNullOrEmpty(str))
                {
                    containerNames.Remove(str);
                    break;
                }
            }

            // Index 0 stands for the container root; ButtonFinish_Click stores an empty Folder for
            // it.
            containerNames.Insert(0, "blank - {root folder}");

            this.DropDownListFolder.DataSource = containerNames;
            this.DropDownListFolder.DataBind();

            PanelPickFolder.Visible = true;
        }

        protected void ButtonFinish_Click(Object sender, EventArgs e)
        {
            try
            {
                Rackspace.CloudFiles.Connection conn = GetOpenStackConnection(TxtAccessKey.Text.Trim(), TxtSecretKey.Text.Trim());

                // Re-listed so a container removed since the test, or the placeholder, is refused.
                List<String> containerNames = conn.GetContainers();

                bool isValidContainer = false;
                foreach (String containerName in containerNames)
                {
                    if (this.DropDownListBuckets.SelectedValue == containerName)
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

                if (PageGSD == null)
                {
                    ErrorMsg.Text = "Session expired, please refresh page or login again";
                    return;
                }

                VelteZoDescriptor gsd = new VelteZoDescriptor();

                // Starts from the existing descriptor so fields this page does not edit keep their
                // values.
                gsd.CopyFields(PageGSD);

                gsd.AccessKeyId = TxtAccessKey.Text.Trim();
                gsd.SecretKey = TxtSecretKey.Text.Trim();
                gsd.Bucket = this.DropDownListBuckets.SelectedValue;
                // Index 0 is the root entry, stored as an empty folder.
                gsd.Folder = this.DropDownListFolder.SelectedIndex > 0 ? this.DropDownListFolder.SelectedValue : "";

                // Plain OpenStack stores the endpoint text; a named provider stores the enum name,
                // e.g. AuthUrl.HpCloud becomes "HpCloud".
                if (Flavor == AuthUrl.OpenStack)
                {
                    gsd.AccessPoint = TextBoxEndPoint.Text.Trim(); ;
                }
                else
                {
                    gsd.AccessPoint = Flavor.ToString("f");
                }

                Result res = SaveGSD(gsd);

                if (res.Success == false)
                {
                    errmsg = res.Reason;
                }
            }
            catch (Exception hex)
            {
                // Exceptions are only traced; the label is not updated.
                System.Diagnostics.Trace.WriteLine(hex.Message);
                return;
            }
        }
    }
}
