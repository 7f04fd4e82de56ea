using System;
using System.Data;
using System.Web.Security;

namespace user
{
    /// <summary>A reseller's credit lines (users, storage) and how much of them its tenants use.</summary>
    public class GladReseller
    {
        public Guid CompanyId { get; set; }
        public int UserLine { get; set; }
        public int StorageLine { get; set; }
        public int UserLineUsed { get; set; }
        public int StorageLineUsed { get; set; }
    }

    public static class GladResellerMgr
    {
        /// <summary>
        /// The reseller (dbo.xaf_Resellers) with the lines it has used (settings UserLineUsed and
        /// StorageLineUsed, tag reseller_credit, of the company); null when there is none.
        /// </summary>
        public static GladReseller GetReseller(Guid CompanyId)
        {
            DataTable dt = DB.Query(@"SELECT ""UserLine"", ""StorageLine"" FROM dbo.""xaf_Resellers"" WHERE ""CompanyId"" = @p0", CompanyId);
            if (dt.Rows.Count == 0)
                return null;
            GladReseller reseller = new GladReseller { CompanyId = CompanyId, UserLine = (int)dt.Rows[0]["UserLine"], StorageLine = (int)dt.Rows[0]["StorageLine"] };
            int used;
            int.TryParse(ClusterSettings.GetSingleUserSetting(CompanyId, "UserLineUsed", "reseller_credit"), out used);
            reseller.UserLineUsed = used;
            used = 0;
            int.TryParse(ClusterSettings.GetSingleUserSetting(CompanyId, "StorageLineUsed", "reseller_credit"), out used);
            reseller.StorageLineUsed = used;
            return reseller;
        }

        public static void UpdateResellerCreditLineUsed(Guid CompanyId, int UserLineUsed, int StorageLineUsed)
        {
            ClusterSettings.AddOrUpdateUserSetting(CompanyId, "UserLineUsed", UserLineUsed.ToString(), "reseller_credit");
            ClusterSettings.AddOrUpdateUserSetting(CompanyId, "StorageLineUsed", StorageLineUsed.ToString(), "reseller_credit");
        }

        /// <summary>
        /// The company whose e-mail (any case) and password match, else Guid.Empty; the password is kept as
        /// its upper-case MD5 hex, as the portal's reseller pages write it.
        /// </summary>
        public static Guid GetResellerIdByLogin(string Email, string Password)
        {
            string hash = FormsAuthentication.HashPasswordForStoringInConfigFile((Password ?? "").Trim(), "MD5");
            object id = DB.Scalar(@"SELECT ""CompanyId"" FROM dbo.""xaf_Resellers"" WHERE ""EmailLowerCase"" = @p0 AND ""Password"" = @p1", (Email ?? "").Trim().ToLower(), hash);
            return id == null ? Guid.Empty : (Guid)id;
        }
    }
}
