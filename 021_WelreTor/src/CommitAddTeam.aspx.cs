/*
 * Creates a new team account on the page's first load. It checks the requested user and storage
 * plan, then charges it against either a reseller's credit lines or the installed app's leftover
 * user quota. It then registers the admin user, logs in as that user, provisions a storage service
 * and stores the resulting storage context as user metadata. On success it sends a welcome email,
 * writes back the consumed quota and redirects to the teams page. Each failure puts a message in
 * ErrorMsg or InfoMsg and stops, so every later step runs only after the earlier ones succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace WelreTor
{
    public partial class CommitAddTeam : BasePage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks return at once, so the account creation runs only on the initial GET of
            // the page and is not repeated when the page posts back.
            if (Page.IsPostBack)
            {
                return;
            }

            CommitChange();
        }

        /// <summary>
        /// m_ResellerMode is set when a reseller session is valid. m_Reseller is filled by
        /// LoadReseller and holds the updated credit counters until they are written back after
        /// success.
        /// </summary>
        public bool m_ResellerMode = false;
        user.GladReseller m_Reseller = null;
        /// <summary>
        /// Looks up the reseller for PageCompanyId. A null result or any exception redirects to the
        /// reseller login page and leaves m_Reseller null, which CommitChange checks for.
        /// </summary>
        protected void LoadReseller()
        {
            try
            {
                user.GladReseller R = user.GladResellerMgr.GetReseller(PageCompanyId);
                if (R == null)
                {
                    Response.Redirect("ResellerLogin.page.aspx");
                    return;
                }

                m_Reseller = R;
            }
            catch (Exception)
            {
                Response.Redirect("ResellerLogin.page.aspx");
            }
        }

        private void CommitChange()
        {
            // In bring-your-own-storage mode with storage not yet set up, the user is sent to the
            // provider's setup page, found under the setting "BYOC_" + provider id + "_SetupPage".
            // If that setting is empty, a message is shown and nothing is created.
            if (PageBYOC && !PageStorageReady)
            {
                string Url = VelteZo.Utils.GetTallanorSetting("BYOC_" + PageStorageProviderId + "_SetupPage");
                if (String.IsNullOrEmpty(Url))
                {
                    System.Diagnostics.Trace.WriteLine("[Trial]no storage config page:" + PageStorageProviderId);
                    InfoMsg.Text = "Missing storage config file" + PageStorageProviderId;
                    return;
                }

                Response.Redirect(Url);
                return;
            }

            // Defaults are 3 users and 100 storage, and a parsed 0 also falls back to them:
            // PageUserPlan "0" gives 3. A non-numeric or null value makes int.Parse throw, so the
            // request stops with "Invalid parameter".
            int IntUserLine = 3;
            int IntStorageLine = 100;

            try
            {
                IntUserLine = int.Parse(PageUserPlan);
                IntStorageLine = int.Parse(PageStoragePlan);
                if (IntUserLine == 0)
                    IntUserLine = 3;

                if (IntStorageLine == 0)
                    IntStorageLine = 100;
            }
            catch (Exception)
            {
                ErrorMsg.Text = "Invalid parameter";
                return;
            }


            if (IsValidRSession)
            {
                m_ResellerMode = true;
                LoadReseller();

                if (m_Reseller == null)
                {
                    ErrorMsg.Text = "Invalid reseller object.";
                    return;
                }

                // The requested amounts are added to the used counters before the limits are
                // checked. A limit of 0 or less skips the check. Example: UserLine 10,
                // UserLineUsed 8, request 3 gives 11 > 10, so it is rejected. The counters reach
                // storage only after full success.
                m_Reseller.UserLineUsed += IntUserLine;
                m_Reseller.StorageLineUsed += IntStorageLine;

                if (m_Reseller.UserLine > 0 && m_Reseller.UserLineUsed > m_Reseller.UserLine)
                {
                    ErrorMsg.Text = "You don't have enough user credit line.";
                    return;
                }

                if (m_Reseller.StorageLine > 0 && m_Reseller.StorageLineUsed > m_Reseller.StorageLine)
                {
                    ErrorMsg.Text = "You don't have enough storage credit line.";
                    return;
                }

            }
            else if (SessionIsInstalledApp)
            {
                int TrialLeft = 0;

                // For an installed app, the quota is checked only when the profile is not in
                // trial. If the leftover quota is below the request, an installed license with a
                // positive UserLine blocks it; otherwise the shortfall is billed by raising the
                // recurring amount.
                if (!user.GladEntProfile.InTrial(out TrialLeft))
                {
                    int LeftOverUserQuota = user.TallanorCloud.GetLeftOverUserPlan();

                    if (LeftOverUserQuota < IntUserLine)
                    {
                        user.TallanorLicense Lic = user.TallanorCloud.GetInstalledLic();
                        if (Lic != null && Lic.UserLine > 0)
                        {
                            ErrorMsg.Text = "Exceeds licensed user quota.";
                            return;
                        }

                        user.GCEPlanResult Result = user.GladEntProfile.GetGCEPrice();
                        if (!Result.Success)
                        {
                            ErrorMsg.Text = "Failed to retrieve price info.";
                            return;
                        }

                        string ProfileId = user.ClusterSettings.GetSingleSetting("ent_profileid", "group_policy");
                        if (String.IsNullOrEmpty(ProfileId))
                        {
                            ErrorMsg.Text = "Failed to retrieve billing info.";
                            return;
                        }

                        // The shortfall is IntUserLine minus LeftOverUserQuota. For example,
                        // request 5 with leftover 2, SupportPrice 10 and UserPrice 20 passes 3*10
                        // = 30 and 3*30 = 90. A non-empty return value is treated as the error
                        // text.
                        string IncreaseResult = user.GladEntProfile.IncreaseRecurringAmount(ProfileId, (IntUserLine - LeftOverUserQuota) * Result.SupportPrice, (IntUserLine - LeftOverUserQuota) * (Result.UserPrice + Result.SupportPrice));
                        if (!String.IsNullOrEmpty(IncreaseResult))
                        {
                            ErrorMsg.Text = IncreaseResult;
                            return;
                        }

                        // Setting the leftover to exactly the requested count means the
                        // subtraction after success brings it to 0. In the example, leftover
                        // becomes 5, then 5 - 5 = 0.
                        user.TallanorCloud.SetLeftOverUserPlan(IntUserLine);
                    }
                }
            }

            List<user.NamedValue> AccountInfo = PrepareAccountInfo();

            VelteZo.UserMgmtLib Proxy = new VelteZo.UserMgmtLib(null);

            string SystemToken = user.AccessTicket.GetSystemToken("user_registeradmin");
            Proxy.x_glad_sys_token = SystemToken;

            // Registration runs with a system token scoped "user_registeradmin" and no user token,
            // because the admin user does not exist yet.
            user.Result Result1 = Proxy.User_RegisterAdminUser(PageFirstName, PageLastName, PageEmail, PagePassword, PageOrgName, AccountInfo);
            if (Result1 == null || Result1.Success == false)
            {
                InfoMsg.Text = "Server internal error";
                if (Result1 != null)
                    InfoMsg.Text = "Server internal error:" + Result1.Reason;

                System.Diagnostics.Trace.WriteLine("[Trial]no register admin failed");
                return;
            }

            // Logging in as the new admin yields the Cookie used as the user token for the storage
            // signup and the metadata write below.
            user.LoginResult Result2 = user.TallanorCloud.LoginToTallanorCloud(PageEmail, PagePassword);
            if (Result2 == null || Result2.Success == false)
            {
                InfoMsg.Text = "Server internal error[Initialize account]";
                if (Result2 != null)
                    InfoMsg.Text = "Server internal error[Initialize account]:" + Result2.Reason;

                System.Diagnostics.Trace.WriteLine("[Trial]admin login failed");
                return;
            }


            // Signup info defaults to the VelteZo service guid. In BYOC mode it is replaced by
            // PageSignupInfo, which must be present there.
            VelteZo.SignupInfo Info = new VelteZo.SignupInfo();
            Info.ServiceGuid = user.Common.VelteZoGuid;

            if (PageBYOC)
            {
                if (PageSignupInfo != null)
                {
                    Info = PageSignupInfo;
                }
                else
                {
                    InfoMsg.Text = "Server internal error[Initialize storage plugin]";
                    System.Diagnostics.Trace.WriteLine("[Trial]sign up storage failed");
                    return;
                }
            }

            VelteZo.WcfClientLibStorage Client = new VelteZo.WcfClientLibStorage();

            SystemToken = user.AccessTicket.GetSystemToken("initstorage");
            Client.x_glad_sys_token = SystemToken;
            Client.x_glad_token = Result2.Cookie;

            string StorageContext = "";

            // There are three ways to get StorageContext. BYOC signs up at PageBYOCEndPoint. An
            // installed app builds the context locally from the PageDefaultStorCfg XML with the
            // home storage guid and ServiceType 9. Otherwise a signup call goes to the configured
            // default endpoint.
            if (PageBYOC)
            {
                Client.UserEndPoint = PageBYOCEndPoint;

                user.Result Result22 = Client.Storage_SignupService(null, Info, user.LoadBalancer.GetCurrentNode().m_UserManagementRoot);

                if (Result22 == null || Result22.Success == false)
                {
                    InfoMsg.Text = "Server internal error[Create storage space]";
                    if (Result22 != null)
                        InfoMsg.Text = "Server internal error[Create storage space]:" + Result22.Reason;

                    return;
                }

                StorageContext = Result22.Context;
            }
            else
            {
                if (SessionIsInstalledApp)
                {
                    user.VelteZoDescriptor Dom = new user.VelteZoDescriptor();
                    Dom.fromXml(PageDefaultStorCfg);
                    Dom.Guid = user.Common.HomeStorageServiceGuid.ToString();
                    Dom.ServiceType = 9;
                    StorageContext = Dom.toXml();
                }
                else
                {
                    Info = new VelteZo.SignupInfo();
                    Info.ServiceGuid = user.Common.VelteZoGuid;


                    Client = new VelteZo.WcfClientLibStorage();

                    SystemToken = user.AccessTicket.GetSystemToken("initstorage");
                    Client.x_glad_sys_token = SystemToken;
                    Client.x_glad_token = Result2.Cookie;


                    // Endpoint priority: the setting named by "DefaultStorage" if it has a value,
                    // else the "VelteZo" setting, else the localhost default.
                    string PrimaryDefine = VelteZo.Utils.GetTallanorSetting("VelteZo");

                    string ByoStorage = VelteZo.Utils.GetTallanorSetting("DefaultStorage");

                    if (!String.IsNullOrEmpty(ByoStorage))
                    {
                        string ByoStorageValue = VelteZo.Utils.GetTallanorSetting(ByoStorage);

                        if (!String.IsNullOrEmpty(ByoStorageValue))
                        {
                            PrimaryDefine = ByoStorageValue;
                        }
                    }

                    // If neither setting yields a value, the endpoint falls back to the localhost
                    // storage service URL.
                    Client.UserEndPoint = PrimaryDefine;
                    if (String.IsNullOrEmpty(Client.UserEndPoint))
                    {
                        Client.UserEndPoint = "http://localhost/gladstor/g.svc/";
                    }


                    user.Result Result22 = Client.Storage_SignupService(null, Info, user.LoadBalancer.GetCurrentNode().m_UserManagementRoot);

                    if (Result22 == null || Result22.Success == false)
                    {
                        ErrorMsg.Text = "Server internal error[Create storage space]";
                        if (Result22 != null)
                            ErrorMsg.Text = "Server internal error[Create storage space]:" + Result22.Reason;

                        return;
                    }

                    StorageContext = Result22.Context;
                }

            }

            // The proxy now carries both a fresh "initstorage" system token and the new admin's
            // cookie, so the metadata is written for that user. The context is stored under the
            // home storage service key with type "service_storage".
            SystemToken = user.AccessTicket.GetSystemToken("initstorage");
            Proxy.x_glad_sys_token = SystemToken;
            Proxy.x_glad_token = Result2.Cookie;

            user.Result Result3 = Proxy.User_PutMeta(null, user.Common.HomeStorageServiceString,
               StorageContext,
               "service_storage");

            // On failure only a message is shown; the quota counters are not written back and no
            // redirect happens.
            if (Result3 == null || Result3.Success == false)
            {
                InfoMsg.Text = "Server internal error[finalize account]";
                if (Result3 != null)
                    InfoMsg.Text = "Server internal error[finalize account]:" + Result3.Reason;

            }
            else
            {
                string ContactEmail = PageEmail + "\n";


                user.EmailUtils.SendWelcomeAdminEmail(GetBrandingSettingObjectId(), Request, ContactEmail, PageEmail, PageFirstName + " " + PageLastName, null);

                // Quota is written back only here, after every step succeeded. The reseller's
                // incremented counters are saved. For an installed app the leftover drops by the
                // requested count, e.g. leftover 5 with request 3 gives 2.
                if (IsValidRSession)
                {
                    user.GladResellerMgr.UpdateResellerCreditLineUsed(PageCompanyId, m_Reseller.UserLineUsed, m_Reseller.StorageLineUsed);
                }
                else if (SessionIsInstalledApp)
                {
                    int LeftOverUserQuota = user.TallanorCloud.GetLeftOverUserPlan();
                    user.TallanorCloud.SetLeftOverUserPlan(LeftOverUserQuota - IntUserLine);
                }

                Response.Redirect("TeamsMgrPage.aspx");
            }
        }

        /// <summary>
        /// Loads the user's "acct_info" settings into session and page properties. It returns false
        /// only when the list is null. ToDictionary throws if two settings share a name.
        /// </summary>
        private bool LoadUser(Guid UserId)
        {
            List<user.NamedValue> VAL = user.ClusterSettings.GetUserSettings(UserId, "acct_info");
            if (VAL == null)
            {
                ErrorMsg.Text = (string)GetLocalResourceObject("errormsg1");
                return false;
            }

            Dictionary<string, string> VALDic = VAL.Cast<user.NamedValue>().ToDictionary<user.NamedValue, string, string>(o => o.Name, o => o.Value);

            if (VALDic.ContainsKey("ProductType"))
            {
                SessionProductType = VALDic["ProductType"];
            }
            else
            {
                // A missing ProductType defaults to "GCLOUD".
                SessionProductType = "GCLOUD";
            }

            // A plain PaypalProfileId takes precedence. Otherwise EntProfileId is decrypted, and a
            // decryption failure leaves PaypalProfileId unchanged.
            if (VALDic.ContainsKey("PaypalProfileId"))
                PaypalProfileId = VALDic["PaypalProfileId"];             
            else if (VALDic.ContainsKey("EntProfileId"))
            {
                try
                {
                   PaypalProfileId = user.AccessTicket.Decrypt(VALDic["EntProfileId"], 1);
                }
                catch(Exception)
                {
                }
            }

            if (VALDic.ContainsKey("StoragePlan"))
                CurrentStoragePlan = VALDic["StoragePlan"];

            if (VALDic.ContainsKey("UserPlan"))
                CurrentUserPlan = VALDic["UserPlan"];


            // An empty edition maps to Personal. Otherwise the value is compared with each enum
            // member's name ("f" format), and a value matching none leaves PageProductEdition
            // unchanged.
            if (VALDic.ContainsKey("AccountProdType"))
            {
                SessionProductEdition = VALDic["AccountProdType"];

                if (String.IsNullOrEmpty(SessionProductEdition))
                {
                    PageProductEdition = user.ProductEdition.Personal;
                }
                else
                {
                    if(SessionProductEdition==user.ProductEdition.Business.ToString("f"))
                        PageProductEdition = user.ProductEdition.Business;

                    if (SessionProductEdition==user.ProductEdition.Commercial.ToString("f"))
                        PageProductEdition = user.ProductEdition.Commercial;

                    if (SessionProductEdition==user.ProductEdition.Personal.ToString("f"))
                        PageProductEdition = user.ProductEdition.Personal;
                }

            }

            try
            {
                // The account is marked as a reseller account when "ResellerSelf" is present, or
                // when the profile id parses as a non-empty GUID.
                if (VALDic.ContainsKey("ResellerSelf"))
                {
                    ResellerAccount = true;
                    ErrorMsg.Text = "Failed to load account info1:" + ResellerAccount;
                }
                else
                {
                    Guid OwnerGuid = Guid.Empty;
                    if (Guid.TryParse(PaypalProfileId, out OwnerGuid) && OwnerGuid != Guid.Empty)
                    {
                        ErrorMsg.Text = "Failed to load account info:" + ResellerAccount;
                        ResellerAccount = true;
                    }
                }
            }
            catch (Exception)
            {
            }


            return true;
        }
    }
}
