/*
 * Completes an administrator sign-up through a fixed chain of service calls, where each call must
 * succeed before the next one runs. Page_Load registers the user and logs the new account in. It
 * then signs the account up for a storage service, at an endpoint chosen from the BYOC flag,
 * request cookies or settings, and saves the returned storage descriptor as user metadata under
 * the new login cookie. On the first failed call it writes a localized error into InfoMsg, adding
 * the service's reason when a result came back, and stops. On success it fills the session
 * properties, sends a welcome email chosen by product type and edition, sets the token cookie and
 * redirects.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using VelteZo;
using user;


namespace WelreTor
{
    public partial class CommitRegister : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // When the BYOC storage is not ready yet, the user is sent to that provider's setup
            // page. If no setup page is configured, the request ends here and nothing is
            // registered.
            if (this.PageBYOC && this.PageStorageReady == false)
            {
                string setupPage = Utils.GetTallanorSetting("BYOC_" + this.PageStorageProviderId + "_SetupPage");
                if (string.IsNullOrEmpty(setupPage) == true) return;

                Response.Redirect(setupPage);
                return ;
            }

            // The named values from PrepareAccountInfo travel with the registration call as extra
            // account data.
            List<NamedValue> nValues = PrepareAccountInfo();

            UserMgmtLib proxy = new UserMgmtLib();
            // The registration call is authorized by a system token alone, because no user session
            // exists yet.
            string x_glad_sys_token = AccessTicket.GetSystemToken(DefaultTokens.UserRegisterAdminToken);
            proxy.x_glad_sys_token = x_glad_sys_token;

            Result result = proxy.User_RegisterAdminUser(this.PageFirstName, this.PageLastName, this.PageEmail, this.PagePassword, this.PageOrgName, nValues);
            // Each stage reports failure the same way: a null result or Success false shows the
            // stage's localized text. When a result object exists, ": " and its Reason are
            // appended, e.g. "<LocIntSerErr text>: <Reason>".
            if (result == null || result.Success == false)
            {
                InfoMsg.Text = LocIntSerErr.Text;
                if (result != null)
                    InfoMsg.Text = LocIntSerErr.Text + ": " + result.Reason;

                return;
            }

            //First Time User

            LoginResult loginResult = TallanorCloud.LoginToTallanorCloud(this.PageEmail, this.PagePassword, null, null);
            if (loginResult == null || loginResult.Success == false)
            {
                InfoMsg.Text = LocIntSerErrIniAcc.Text;
                if (loginResult != null)
                    InfoMsg.Text = LocIntSerErrIniAcc.Text + ": " + loginResult.Reason;

                return ;
            }

            // The default SignupInfo carries Common.VelteZoGuid. For BYOC it is replaced as a
            // whole by PageSignupInfo, so that GUID is discarded.
            SignupInfo sInfo = new SignupInfo();
            sInfo.ServiceGuid = Common.VelteZoGuid;

            if (this.PageBYOC == true)
            {
                if (this.PageSignupInfo != null)
                {
                    sInfo = this.PageSignupInfo;
                }
                else
                {
                    // A BYOC sign-up without PageSignupInfo ends here after the user has been
                    // created and logged in, and no InfoMsg text is set.
                    return;
                }
            }

            WcfClientLibStorage storageProxy = new WcfClientLibStorage();

            string x_glad_sys_token_init = AccessTicket.GetSystemToken(DefaultTokens.InitStorageToken);
            storageProxy.x_glad_sys_token = x_glad_sys_token_init;
            // The storage calls carry the new user's login cookie next to the init-storage system
            // token, so the signup is made as that account.
            storageProxy.x_glad_token = loginResult.Cookie;


            if (this.PageBYOC)
            {
                storageProxy.UserEndPoint = this.PageBYOCEndPoint ;
            }
            else
            {
                HttpCookie cookieGoogleStorage = Request.Cookies[DefaultCookie.GoogleCookieStorageCounter];
                HttpCookie cookieHpStorage = Request.Cookies[DefaultCookie.HPCloudStorageCounter];

                // Without BYOC, the endpoint is picked in this order: the first storage-counter
                // cookie, then the second, then the configured default. A cookie counts only when
                // it is present and its value is not empty.
                if (cookieGoogleStorage != null && string.IsNullOrEmpty(cookieGoogleStorage.Value) == false)
                {
                    // Choosing a storage backend through a cookie clears BringOwnAccount on the
                    // default SignupInfo.
                    sInfo.BringOwnAccount = false;

                    storageProxy.UserEndPoint = Utils.GetTallanorSetting("BYOC_GSD_EndPoint");
                    if (string.IsNullOrEmpty(storageProxy.UserEndPoint))
                    {
                        storageProxy.UserEndPoint = "http://localhost:8080/googlestor/g.svc/";
                    }
                }
                else
                if (cookieHpStorage != null && string.IsNullOrEmpty(cookieHpStorage.Value) == false)
                {
                    sInfo.BringOwnAccount = false;

                    storageProxy.UserEndPoint = Utils.GetTallanorSetting("BYOC_HPCLOUD2_EndPoint");
                    if (string.IsNullOrEmpty(storageProxy.UserEndPoint))
                    {
                        storageProxy.UserEndPoint = "http://localhost:8080/gladhp/g.svc/";
                    }
                }
                else
                {
                    // Resolution order: the "VelteZo" setting, then the setting whose name
                    // is stored under DefaultStorage, if it is non-empty. The local address is
                    // used only when both are empty.
                    string configedDefaultStorageServiceUrl = Utils.GetTallanorSetting("VelteZo");
                    string defaultStorageMethod = Utils.GetTallanorSetting(DefaultConfig.DefaultStorage);
                    if (string.IsNullOrEmpty(defaultStorageMethod) == false)
                    {
                        string readDefaultStorageMethod = Utils.GetTallanorSetting(defaultStorageMethod);
                        if (string.IsNullOrEmpty(readDefaultStorageMethod) == false)
                        {
                            configedDefaultStorageServiceUrl = readDefaultStorageMethod;
                        }
                    }

                    storageProxy.UserEndPoint = configedDefaultStorageServiceUrl;

                    // If every configured source is empty, a built-in local address is the last
                    // fallback.
                    if (string.IsNullOrEmpty(storageProxy.UserEndPoint))
                    {
                        storageProxy.UserEndPoint = "http://localhost/gladstor/g.svc/";
                    }
                }
            }


            
            // The returned Context holds the storage descriptor as XML, and later steps use it as
            // the payload for User_PutMeta.
            Result resultSto = storageProxy.Storage_SignupServiceEx(null, sInfo, LoadBalancer.GetCurrentNode().m_UserManagementRoot);
            if (resultSto == null || resultSto.Success == false)
            {
                InfoMsg.Text = LocIntSerErrCreStoSpa.Text;
                if (resultSto != null)
                    InfoMsg.Text = LocIntSerErrCreStoSpa.Text + ": " + resultSto.Reason;

                return;
            }


            //Set the account to have data at rest local encryption
            if (this.PageBizAccount)
            {
                // For business accounts, the descriptor is parsed, its DataAtRestEncryption is set
                // and it is serialized back into resultSto.Context. This must happen before
                // User_PutMeta so that the saved metadata carries the flag.
                VelteZoDescriptor gdesc = new VelteZoDescriptor();
                gdesc.fromXml(resultSto.Context);

                gdesc.DataAtRestEncryption = true;                

                resultSto.Context = gdesc.toXml();
            }

            // The management proxy is reused with the init-storage system token and the user's
            // login cookie to store the descriptor under Common.HomeStorageServiceString.
            string x_glad_sys_token_mgmt = AccessTicket.GetSystemToken(DefaultTokens.InitStorageToken);
            proxy.x_glad_sys_token = x_glad_sys_token_mgmt;
            proxy.x_glad_token = loginResult.Cookie;

            Result resultMeta = proxy.User_PutMeta(null, Common.HomeStorageServiceString, resultSto.Context, WSResourceType.ServiceStorage);
            if (resultMeta == null || resultMeta.Success == false)
            {
                InfoMsg.Text = LocIntSerErrFinAcc.Text;
                if (resultMeta != null)
                    InfoMsg.Text = LocIntSerErrFinAcc.Text + ": " + resultMeta.Reason;

                return;
            }

            // Session values are set only after all four service calls have succeeded.
            this.AccountEmail = loginResult.User.Email;
            this.SessionIsAdmin = loginResult.User.IsAdmin;
            this.SessionFullName = loginResult.User.FirstName + " " + loginResult.User.LastName;
            this.SessionHasStorage = true;
            // The "f" format writes the edition enum as its name, not as its number.
            this.SessionProductEdition = this.PageProductEdition.ToString("f");
            this.SessionPortalServer = loginResult.PortalServer;
            this.SessionDomainId = loginResult.User.DomainId.ToString();
            this.SessionUserId = loginResult.User.UserGuid.ToString();

            try
            {
                // A failure of the search-domain lookup is swallowed, so it never blocks the
                // finished registration.
                GladSearch.GetSearchDomainString(loginResult.User.DomainId, loginResult.User.UserGuid);
            }
            catch (Exception)
            {
            }

            // SessionHasStorage, set to true above, is final only here. For the desktop product
            // type (compared ignoring case) it follows PageUserSelectPremium, and for every other
            // product type it stays true.
            if (String.Compare(this.ProductType, TallanorCloudDesktop.ProductType, true) == 0)
            {
                if (this.PageUserSelectPremium)
                    this.SessionHasStorage = true;
                else
                    this.SessionHasStorage = false;

                this.SessionProductType = TallanorCloudDesktop.ProductType;
            }
            else
            {
                this.SessionProductType = TallanorCloudEnterprise.ProductType;
                this.SessionHasStorage = true;
            }

            // forEmail holds a summary block for the welcome email. The parenthesis opened on the
            // next line is closed after the optional lines.
            string forEmail = this.PageEmail + "\n";
            forEmail += "(" + LocConID.Text + ": " + this.PaypalProfileId + "\n";
            forEmail += LocUseCou.Text + ": " + this.PageUserPlan + "\n";
            
            if (this.PageBYOC == true)
            {
                forEmail += LocBriYouStoAcc.Text + ": " + this.PageStorageProviderId + "\n";

            }
            else
            {
                // Only a desktop Free edition leaves out the storage-plan and recurring-amount
                // lines. Example: desktop Pro includes both lines, while any edition of another
                // product type also includes both.
                if (this.ProductType != TallanorCloudDesktop.ProductType || this.PageProductEdition != TallanorCloudDesktop.ProductEdition.Free)
                {
                    forEmail += LocStoPla.Text + ": " + this.PageStoragePlan + "\n";
                }
            }

            if (this.ProductType != TallanorCloudDesktop.ProductType || this.PageProductEdition != TallanorCloudDesktop.ProductEdition.Free)
            {
                forEmail += LocRecAmo.Text + ": " + this.RecurringAmount;

            }

            forEmail += ")\n";

            if (this.ProductType == TallanorCloudDesktop.ProductType)
            {
                if (this.PageProductEdition == TallanorCloudDesktop.ProductEdition.Free)
                {
                    //no email for now
                }
                else
                if (this.PageProductEdition == TallanorCloudDesktop.ProductEdition.Pro)
                {
                    // Produces a text such as "(<LocSelPre>=True, <LocQuaForUpg>=False,
                    // <LocAca>=True)" from the three boolean flags.
                    string upgradeacademic = "(" + LocSelPre.Text + "=" + this.PageUserSelectPremium;
                    upgradeacademic += ", " + LocQuaForUpg.Text + "=" + this.PageUserQualifyUpgrade;
                    upgradeacademic += ", " + LocAca.Text + "=" + this.PageUserSelectAcademic;
                    upgradeacademic += ")";

                    // Email precedence: qualifying for an upgrade wins over academic, academic
                    // wins over premium, and premium wins over the plain Pro email.
                    if (this.PageUserQualifyUpgrade)
                        EmailUtils.SendWelcomeGCDProUpgradeEmail(Request, forEmail, this.PageEmail, upgradeacademic, this.PageFirstName + " " + this.PageLastName, null);
                    else
                    if(this.PageUserSelectAcademic)
                        EmailUtils.SendWelcomeGCDProAcademicEmail(Request, forEmail, this.PageEmail, upgradeacademic, this.PageFirstName + " " + this.PageLastName, null);
                    else
                    if (this.PageUserSelectPremium)
                        EmailUtils.SendWelcomeGCDProWithPremiumEmail(Request, forEmail, this.PageEmail, upgradeacademic, this.PageFirstName + " " + this.PageLastName, null);
                    else
                        EmailUtils.SendWelcomeGCDProEmail(Request, forEmail, this.PageEmail, upgradeacademic, this.PageFirstName + " " + this.PageLastName, null);
                }
                else
                if (this.PageProductEdition == TallanorCloudDesktop.ProductEdition.Premium)
                {
                    EmailUtils.SendWelcomeGCDPremiumEmail(Request, forEmail, this.PageEmail, this.PageFirstName + " " + this.PageLastName, null);
                }
            }
            else
            {
                // Non-desktop accounts get a branded email: personal, then business, then the
                // general admin email.
                if(this.PagePersonalAccount)
                    EmailUtils.SendWelcomePersonalAdminEmail(this.GetBrandingSettingObjectId(), this.Request, forEmail, this.PageEmail, this.PageFirstName + " " + this.PageLastName, null);
                else
                if(this.PageBizAccount)
                    EmailUtils.SendWelcomeBizAccountAdminEmail(this.GetBrandingSettingObjectId(), this.Request, forEmail, this.PageEmail, this.PageFirstName + " " + this.PageLastName, null);
                else
                    EmailUtils.SendWelcomeAdminEmail(this.GetBrandingSettingObjectId(), this.Request, forEmail, this.PageEmail, this.PageFirstName + " " + this.PageLastName, null);
            }

            this.MountCloudStorage = false;

            // A reseller self sign-up shown in compact mode only closes the window, so no token
            // cookie is set on this path.
            if (string.IsNullOrEmpty(this.PageResellerSelf) == false && string.Compare(base.DisplayMode,"compact", true) == 0)
            {
                Response.Redirect("/portal/CloseWin.htm");
            }
            else
            {
                SetDomainCookie(DefaultCookie.Token, loginResult.Cookie);

                if (string.IsNullOrEmpty(this.DisplayMode) == false && String.Compare(this.DisplayMode, "compact", true) == 0)
                {
                    Response.Redirect("About.aspx");
                }
                else
                {
                    // The state cookie is emptied before the account opens in the web app. When
                    // the login result names a portal server, its address is used as a prefix to
                    // WebAppPage.aspx.
                    SetDomainCookie(DefaultCookie.State, ""); //Clean the session on login
                    if (string.IsNullOrEmpty(loginResult.PortalServer))
                        Response.Redirect("WebAppPage.aspx");
                    else
                        Response.Redirect(loginResult.PortalServer + "WebAppPage.aspx");
                }
            }
            
        }
    }
}
