/*
 * Answers the reseller's calls as web endpoints, with a new instance for each call and no state
 * kept between calls. The company is read again on every call from the partner token in the
 * x-glad-rtoken header. SellToUser hands registration to user management and then adds the memo
 * and storage config. The other tenant calls go through OwnSale, which turns the e-mail into the
 * tenant's domain and checks that a sale row links it to the caller's company. Terminate, suspend,
 * resume and change plan write that row through SetSale, and every failure comes back through Fail
 * as a result whose Reason is set.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using user;

namespace Reseller
{
    /// <summary>
    /// Resellers (dbo."xaf_Resellers") and the tenants they sold (dbo."xaf_ResellerSale", 001_user/user.sql).
    /// A sale is made by registering the tenant's administrator through user management with the
    /// reseller's account info (ResellerGuid, plans), which records the sale; the other calls find the
    /// sale by the tenant's e-mail among the signed-in reseller's own.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Service1 : IReseller
    {
        /// <summary>The e-mail and the MD5 password hash the portal's ResellerLoginPage matches.</summary>
        [WebInvoke(UriTemplate = "login", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public PartnerLoginResult Login(string username, string password)
        {
            PartnerLoginResult r = new PartnerLoginResult();
            // Guid.Empty stands for no match, and that is the only case that fails the login.
            Guid id = GladResellerMgr.GetResellerIdByLogin(username, password);
            if (id == Guid.Empty)
                return Fail(r, FAILED_REASON.AUTH_FAILED);
            // The token carries the reseller id, and CompanyFromToken later gives it back as the
            // company that owns the sales.
            r.Token = AccessTicket.GetPartnerToken(id);
            // The namespace server of the node that answers the login goes back with the token.
            r.NSEndPoint = LoadBalancer.GetCurrentNode().m_NameSpaceServer;
            r.Success = true;
            return r;
        }

        [WebInvoke(UriTemplate = "selltouser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SellToUser(string Company, string FirstName, string LastName, string Email, int UserPlan, int StoragePlan, string Edition,
            string Memo, string Password, string StorageConfig)
        {
            Result r = new Result();
            // A missing or unknown token gives Guid.Empty, so the call stops here with
            // INVALID_TOKEN before anything is registered.
            Guid company = CompanyFromToken();
            if (company == Guid.Empty)
                return Fail(r, FAILED_REASON.INVALID_TOKEN);

            // User management receives the plans as decimal strings (UserPlan 5 gives "5"), a null
            // Edition as "", and the recurring fields blank.
            List<NamedValue> info = new List<NamedValue>();
            info.Add(new NamedValue { Name = "ResellerGuid", Value = company.ToString() });
            info.Add(new NamedValue { Name = "ResellerSelf", Value = "true" });
            info.Add(new NamedValue { Name = "UserPlan", Value = UserPlan.ToString() });
            info.Add(new NamedValue { Name = "StoragePlan", Value = StoragePlan.ToString() });
            info.Add(new NamedValue { Name = "AccountProdType", Value = Edition ?? "" });
            info.Add(new NamedValue { Name = "RecurringPeriod", Value = "" });
            info.Add(new NamedValue { Name = "RecurringAmount", Value = "" });

            VelteZo.UserMgmtLib usermgmt = new VelteZo.UserMgmtLib(null);
            // The system token is issued for the user_registeradmin scope and is used only for
            // this one registration.
            usermgmt.x_glad_sys_token = AccessTicket.GetSystemToken("user_registeradmin");
            // r is replaced by user management's own result, so its failure reason reaches the
            // reseller unchanged.
            r = usermgmt.User_RegisterAdminUser(FirstName, LastName, Email, Password, Company, info);
            if (!r.Success)
                return r;

            // The tenant's domain is found through the new administrator's e-mail, and the memo
            // update below changes only the row that pairs this company with that domain; a null
            // Memo is stored as "".
            Guid domain = TenantDomain(Email);
            DB.Execute(@"UPDATE dbo.""xaf_ResellerSale"" SET ""Memo"" = @p2 WHERE ""SellById"" = @p0 AND ""SellToId"" = @p1", company, domain, Memo ?? "");
            // The storage config is written only when one is given, its outcome is not checked,
            // and the call still reports the registration result.
            if (!string.IsNullOrEmpty(StorageConfig))
                ClusterSettings.AddOrUpdateUserSetting(domain, Common.HomeStorageServiceString, StorageConfig, "service_storage");
            return r;
        }

        /// <summary>The reseller's sales; BeforeExpireDate is an XML dateTime, which DateTime.Parse reads.</summary>
        [WebInvoke(UriTemplate = "enumselltouser", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public ResellerSaleListResult EnumSellToUsers(bool FilterActive, bool Active, bool FilterExpireDate, string BeforeExpireDate)
        {
            ResellerSaleListResult r = new ResellerSaleListResult();
            Guid company = CompanyFromToken();
            if (company == Guid.Empty)
                return Fail(r, FAILED_REASON.INVALID_TOKEN);

            // With the filter off, before is never compared, because "NOT @p3" is already true in
            // the query; with it on, a string DateTime.Parse can't read throws.
            DateTime before = FilterExpireDate ? DateTime.Parse(BeforeExpireDate) : DateTime.MaxValue;
            // Each flag pair works as "NOT flag OR test"; for example FilterActive true with
            // Active false keeps only inactive sales. The LEFT JOIN keeps sales whose tenant has
            // no root admin, and those come back with a null e-mail and null names.
            DataTable dt = DB.Query(@"SELECT s.*, u.""EmailLowerCase"", u.""FirstName"", u.""LastName"" FROM dbo.""xaf_ResellerSale"" s
                LEFT JOIN dbo.""xaf_Users"" u ON u.""DomainId"" = s.""SellToId"" AND u.""IsRootAdmin""
                WHERE s.""SellById"" = @p0 AND (NOT @p1 OR s.""IsActive"" = @p2) AND (NOT @p3 OR s.""ExpireDate"" < @p4)
                ORDER BY s.""CreateDate""", company, FilterActive, Active, FilterExpireDate, before);
            r.SellToUsers = new List<ResellerSale>();
            foreach (DataRow row in dt.Rows)
            {
                ResellerSale sale = new ResellerSale();
                // The direct casts throw when a column holds DBNull, while the columns read with
                // "as string" simply give null.
                sale.SaleId = (Guid)row["SaleId"];
                // The query filters on SellById, so the token's company equals the row's value.
                sale.SellById = company;
                sale.ContractName = row["ContractName"] as string;
                sale.UserPlan = (int)row["UserPlan"];
                sale.StoragePlan = (int)row["StoragePlan"];
                sale.ProductType = row["ProductType"] as string;
                sale.RecurringPeriod = row["RecurringPeriod"] as string;
                sale.NextPayDay = (DateTime)row["NextPayDay"];
                sale.IsActive = (bool)row["IsActive"];
                sale.CreateDate = (DateTime)row["CreateDate"];
                sale.Memo = row["Memo"] as string;
                sale.SellToEmail = row["EmailLowerCase"] as string;
                sale.SellToFirstName = row["FirstName"] as string;
                sale.SellToLastName = row["LastName"] as string;
                r.SellToUsers.Add(sale);
            }
            r.Success = true;
            return r;
        }

        /// <summary>Name/value lines (Base64, as the client packs them) kept as the tenant's account info.</summary>
        [WebInvoke(UriTemplate = "addacctinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result AddAccountInfo(string Email, string AccountInfo)
        {
            Result r = new Result();
            Guid domain;
            if (!OwnSale(Email, r, out domain))
                return r;
            // A null AccountInfo decodes to an empty stream, so nothing is stored and the call
            // still succeeds; text that is not Base64 throws.
            using (StreamReader reader = new StreamReader(new MemoryStream(Convert.FromBase64String(AccountInfo ?? "")), Encoding.UTF8))
            {
                string name;
                // Each pass reads a name line and then a value line, so "UserPlan\n5\nRegion\neu"
                // stores two settings; a trailing name with no value line is stored with a null
                // value.
                while ((name = reader.ReadLine()) != null)
                    ClusterSettings.AddOrUpdateUserSetting(domain, name, reader.ReadLine(), "acct_info");
            }
            // Success is set without looking at what the individual setting writes returned.
            r.Success = true;
            return r;
        }

        [WebInvoke(UriTemplate = "updatestorage", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result UpdateStorageConfig(string Email, string StorageConfig)
        {
            Result r = new Result();
            Guid domain;
            if (!OwnSale(Email, r, out domain))
                return r;
            // Here Success is the outcome of the setting write itself, and a null StorageConfig is
            // passed on as it is.
            r.Success = ClusterSettings.AddOrUpdateUserSetting(domain, Common.HomeStorageServiceString, StorageConfig, "service_storage");
            return r;
        }

        [WebInvoke(UriTemplate = "terminate", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result Terminate(string Email)
        {
            // Only IsActive and IsTerminated change; IsSuspended keeps its value.
            return SetSale(Email, @"""IsActive"" = false, ""IsTerminated"" = true");
        }

        [WebInvoke(UriTemplate = "resume", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result ResumeTenant(string Email)
        {
            // Resume sets IsActive and clears IsSuspended only, so after Terminate it makes the
            // sale active again while IsTerminated stays true.
            return SetSale(Email, @"""IsActive"" = true, ""IsSuspended"" = false");
        }

        [WebInvoke(UriTemplate = "suspend", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result SuspendTenant(string Email)
        {
            return SetSale(Email, @"""IsActive"" = false, ""IsSuspended"" = true");
        }

        [WebInvoke(UriTemplate = "changeplan", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public Result ChangePlan(string Email, int UserPlan, int StoragePlan)
        {
            // The plans become @p2 and @p3, behind the company and domain that SetSale puts first.
            Result r = SetSale(Email, @"""UserPlan"" = @p2, ""StoragePlan"" = @p3", UserPlan, StoragePlan);
            // The tenant's own settings are changed only after the sale row was updated, so a
            // foreign or unknown tenant is left untouched.
            if (r.Success)
            {
                Guid domain = TenantDomain(Email);
                ClusterSettings.AddOrUpdateUserSetting(domain, "UserPlan", UserPlan.ToString(), "acct_info");
                DB.xaf_set_quota(domain, StoragePlan);    // as user management's setacctinfo keeps it
            }
            return r;
        }

        [WebInvoke(UriTemplate = "getacctinfo", BodyStyle = WebMessageBodyStyle.Wrapped, RequestFormat = WebMessageFormat.Xml)]
        public MetaResult GetAccountInfo(string Email)
        {
            MetaResult r = new MetaResult();
            Guid domain;
            if (!OwnSale(Email, r, out domain))
                return r;
            // Only the acct_info group comes back, which holds AddAccountInfo's lines and
            // ChangePlan's UserPlan; the storage config is kept under service_storage and is not
            // included.
            r.MetaList = ClusterSettings.GetUserSettings(domain, "acct_info");
            r.Success = true;
            return r;
        }

        /// <summary>Sets columns of the signed-in reseller's sale to the tenant (@p0 company, @p1 tenant domain, then Values).</summary>
        static Result SetSale(string Email, string Set, params object[] Values)
        {
            Result r = new Result();
            Guid domain;
            if (!OwnSale(Email, r, out domain))
                return r;
            // The order sets the placeholders: @p0 is the company, @p1 the domain, and Values
            // follow from @p2 onward. The token is read a second time here, after OwnSale read it.
            List<object> args = new List<object> { CompanyFromToken(), domain };
            args.AddRange(Values);
            // Set is joined into the statement text, while the values go as parameters. Success
            // means at least one row changed.
            r.Success = DB.Execute(@"UPDATE dbo.""xaf_ResellerSale"" SET " + Set + @" WHERE ""SellById"" = @p0 AND ""SellToId"" = @p1", args.ToArray()) > 0;
            return r;
        }

        /// <summary>The reseller signed in (x-glad-rtoken) sold the tenant whose administrator has this e-mail.</summary>
        static bool OwnSale(string Email, Result r, out Guid Domain)
        {
            // The out parameter must be set on every path, including the early failures.
            Domain = Guid.Empty;
            Guid company = CompanyFromToken();
            if (company == Guid.Empty)
            {
                Fail(r, FAILED_REASON.INVALID_TOKEN);
                return false;
            }
            // An empty e-mail and an unknown user both give Guid.Empty here.
            Domain = TenantDomain(Email);
            // A tenant sold by another reseller fails the same way as an unknown one, with
            // USER_NOT_FOUND, so the caller can't tell the two apart.
            if (Domain == Guid.Empty || DB.Scalar(@"SELECT 1 FROM dbo.""xaf_ResellerSale"" WHERE ""SellById"" = @p0 AND ""SellToId"" = @p1", company, Domain) == null)
            {
                Fail(r, FAILED_REASON.USER_NOT_FOUND);
                return false;
            }
            return true;
        }

        static Guid TenantDomain(string Email)
        {
            // A null or empty e-mail skips the lookup and gives Guid.Empty.
            DBUser u = string.IsNullOrEmpty(Email) ? null : DB.xaf_get_user_by_name(Email);
            return u == null ? Guid.Empty : u.DomainId;
        }

        /// <summary>The company of the partner token (AccessTicket.GetPartnerToken) in x-glad-rtoken, else Guid.Empty.</summary>
        static Guid CompanyFromToken()
        {
            return AccessTicket.GetCompanyIdByPartnerToken(WebOperationContext.Current.IncomingRequest.Headers["x-glad-rtoken"]);
        }

        /// <summary>
        /// Fail is generic so each caller gets back its own result type (PartnerLoginResult,
        /// MetaResult and so on). Reason is the enum's name, for example AUTH_FAILED gives
        /// "AUTH_FAILED".
        /// </summary>
        static T Fail<T>(T r, FAILED_REASON Reason) where T : Result
        {
            r.Success = false;
            r.Reason = Reason.ToString("f");
            return r;
        }
    }
}
