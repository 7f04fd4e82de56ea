/*
 * Handles the Google Drive choice in the storage setup flow. It stores bring-your-own-account
 * signup info and endpoint settings in page state, then redirects to the next configuration page.
 */
using System;
using VelteZo;

namespace WelreTor.StorageConfig
{

    public partial class GoogleDrive : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            SignupInfo signupInfo = new SignupInfo();

            // Holds the enum member's name text instead of a real key; the secret, bucket and
            // folder are left empty.
            signupInfo.AccessKeyId = user.FAILED_REASON.GoogleDrive.ToString("f");
            signupInfo.SecretKey = "";
            signupInfo.Bucket = "";
            signupInfo.Folder = "";
            signupInfo.BringOwnAccount = true;

            // All state is set before the redirect, because Response.Redirect ends the response by
            // default.
            PageStorageReady = true;
            PageSignupInfo = signupInfo;
            PageBYOC = true;
            PageBYOCEndPoint = Utils.GetTallanorSetting("BYOC_GOOGDRIVE_EndPoint");

            Response.Redirect(StorageConfigNextPage);
        }

       
    }
}
