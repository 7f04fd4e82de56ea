/*
 * Lets a user create or edit a storage entry that points at a file-share location, saved as a
 * per-domain user setting in the "service_storage" category. On first load, a non-empty "f" query
 * value switches the page to edit mode: the name is fixed, the name panel is hidden, and the
 * location and user name are filled in from the stored descriptor. On continue, the page validates
 * the "CIFSSetting" group and checks a new name against existing root folders. It then confirms
 * the location exists while impersonating the entered account, builds and saves the descriptor
 * XML, notifies the domain and redirects to a closing page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using user;
using VelteZo;
using System.IO;

namespace WelreTor
{
    public partial class AddLocalStorage : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (this.Page.IsPostBack)
                return;

            String option = Request.QueryString["f"];
            
            //edit mode
            if (String.IsNullOrEmpty(option) == false)
            {
                // The query value carries '|' and ':' in place of '#' and '+', and these two
                // replacements map them back, so "a|b:c" becomes "a#b+c".
                option = option.Replace('|', '#');
                option = option.Replace(':', '+');

                // A name of exactly "/" selects the home storage entry.
                if (String.Compare(option, "/") == 0)
                    option = Common.HomeStorageServiceString;

                this.StorageName.Text = option;

                // Hiding NamePanel also acts as the edit-mode flag that OnContinueClick reads to
                // skip the duplicate-folder check.
                this.NamePanel.Visible = false;
                try
                {
                    // If reading or parsing the setting throws, the form keeps only the name
                    // filled in.
                    String setting = user.ClusterSettings.GetSingleUserSetting(new Guid(SessionDomainId), this.StorageName.Text, "service_storage");
                    if (String.IsNullOrEmpty(setting) == false)
                    {
                        user.VelteZoDescriptor desc = new user.VelteZoDescriptor();
                        desc.fromXml(setting);

                        this.StorageLocation.Text = desc.AccessPoint;
                        this.StorageUser.Text = desc.UserName;
                        // The password box is left blank, so the stored secret is never shown back
                        // to the user.
                        this.StoragePassword.Text = "";
                    }
                }
                catch (Exception)
                {
                }


                
                return;
            }
        }

        protected void OnContinueClick(object sender, EventArgs e)
        {

            this.Page.Validate("CIFSSetting");

            if (IsValid == false)
                return;


            // Only a new entry, where the name panel is visible, is checked against existing
            // folder names.
            if (this.NamePanel.Visible == true)
            {
                if (IsValidNewFolder(StorageName.Text) == false)
                    return;
            }

            
            if (true)
            {
                DirectoryInfo di;

                try
                {
                    // The existence check runs inside the impersonation scope so the share is
                    // reached with the entered credentials; any exception, including a failed
                    // logon, shows its message and stops the save.
                    using (user.Impersonation imp = new user.Impersonation(StorageUser.Text, StoragePassword.Text, StorageLocation.Text))
                    {
                        di = new DirectoryInfo(StorageLocation.Text);

                        if (di == null || di.Exists == false)
                        {
                            ErrorMsg.Text = "Specified location does not exist.";
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorMsg.Text = ex.Message;
                    return;
                }
            }

            // User-entered text is escaped with SecurityElement.Escape so that characters such as
            // '<' or '&' cannot break the XML built here.
            String v = "<StorageDescriptor>";

            // When the "FileServer" setting is empty, a local endpoint is used instead.
            String gladfilesvrendpoint = VelteZo.Utils.GetTallanorSetting("FileServer");

            if (String.IsNullOrEmpty(gladfilesvrendpoint))
                gladfilesvrendpoint = "http://localhost:8080/gladfilesvr/f.svc/";

            v += "<Guid>";
            v += "F98CC6A0-78EA-4B31-AD79-F4F493AA340C";
            v += "</Guid>";
            v += "<Name>";
            v += System.Security.SecurityElement.Escape(StorageName.Text);
            v += "</Name>";
            v += "<Endpoint>";
            v += gladfilesvrendpoint;
            v += "</Endpoint>";
            v += "<AccessPoint>";
            v += System.Security.SecurityElement.Escape(StorageLocation.Text);
            v += "</AccessPoint>";
            v += "<UserName>";
            v += System.Security.SecurityElement.Escape(StorageUser.Text);
            v += "</UserName>";

            //always set the secret
            if (String.IsNullOrEmpty(StoragePassword.Text))
                StoragePassword.Text = "*";

            v += "<SecretKey>";
            v += AccessTicket.Encrypt(StoragePassword.Text, 1);
            v += "</SecretKey>";

            v += "</StorageDescriptor>";

            VelteZoDescriptor storage = new VelteZoDescriptor();
            // The XML is parsed back into a descriptor so Guid and ServiceType can be overwritten
            // and then serialized again; the Guid written above is replaced by the home storage
            // Guid.
            storage.fromXml(v);

            //This is the home storage that was localstorage, this should be true
            storage.Guid = Common.HomeStorageServiceGuid.ToString();

            //Set service type
            storage.ServiceType = 9;

            v = storage.toXml();

            // The setting is keyed by domain and storage name, so saving under an existing name
            // updates that entry.
            if (user.ClusterSettings.AddOrUpdateUserSetting(new Guid(SessionDomainId), StorageName.Text, v, "service_storage") == false)
            {
                ErrorMsg.Text = "Unable to apply settings";
                return;
            }
            else
            {
                try
                {
                    // A failed notification is ignored, because the setting has already been saved
                    // and the page still redirects.
                    GladCloudDomain.OnTeamConfigureChanged(new Guid(SessionDomainId));
                }
                catch (Exception)
                {
                }

                Response.Redirect("/portal/CloseWin.htm");
            }
        }

        /// <summary>
        /// Lists the namespace root using the token from the "y-glad-token" cookie and compares
        /// each entry key with the name, case-sensitively; it returns false with ErrorMsg set on a
        /// match, or when the listing is null or unsuccessful.
        /// </summary>
        protected bool IsValidNewFolder(String name)
        {

            VelteZo.WcfClientLibStorage client = new VelteZo.WcfClientLibStorage();

            client.UserEndPoint = "http://localhost/namespace/n.svc/";
            client.x_glad_token = Request.Cookies["y-glad-token"].Value;

            DirResult result = client.Storage_Dir("", null, 0, false);

            if (result != null && result.Success)
            {
                foreach (FileNode node in result.Contents)
                {
                    if(String.Compare(node.Key, name) == 0)
                    {
                        ErrorMsg.Text = "folder with the same name already exists.";
                        return false;
                    }
                }
            }
            else
            {
                if (result == null)
                {
                    ErrorMsg.Text = "failed to verify folder";
                }
                else
                {
                    ErrorMsg.Text = "failed to verify folder:" + result.Reason;
                }
                return false;
            }

            return true;
        }

        protected void ButtonBack_Click(object sender, EventArgs e)
        {
            // Back closes the window without saving anything.
            Response.Redirect("/portal/CloseWin.htm");
        }
    }
}
