/*
 * Declares a reseller page class that holds one button field and has no logic of its own.
 */
using Google.Apis.Authentication.OAuth2;
using Google.Apis.Services;
using Google.Apis.Authentication.OAuth2.DotNetOpenAuth;
using Google.Apis.Discovery;
using Google.Apis.Drive.v2;

using Google.Apis.Drive.v2.Data;


namespace reseller.StorageConfig
{
    public class GoogleDrive
    {
        protected System.Web.UI.WebControls.Button Button1;
    }
}
