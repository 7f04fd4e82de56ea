using System;
using System.Configuration;
using System.Web.Security;
using Npgsql;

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
            using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["user"].ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(@"SELECT ""UserLine"", ""StorageLine"" FROM dbo.""xaf_Resellers"" WHERE ""CompanyId"" = @p0", conn))
            {
                cmd.Parameters.AddWithValue("p0", CompanyId);
                conn.Open();
                using (NpgsqlDataReader r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        return null;
                    GladReseller reseller = new GladReseller { CompanyId = CompanyId, UserLine = r.GetInt32(0), StorageLine = r.GetInt32(1) };
                    int used;
                    int.TryParse(ClusterSettings.GetSingleUserSetting(CompanyId, "UserLineUsed", "reseller_credit"), out used);
                    reseller.UserLineUsed = used;
                    used = 0;
                    int.TryParse(ClusterSettings.GetSingleUserSetting(CompanyId, "StorageLineUsed", "reseller_credit"), out used);
                    reseller.StorageLineUsed = used;
                    return reseller;
                }
            }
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
            using (NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["user"].ConnectionString))
            using (NpgsqlCommand cmd = new NpgsqlCommand(@"SELECT ""CompanyId"" FROM dbo.""xaf_Resellers"" WHERE ""EmailLowerCase"" = @p0 AND ""Password"" = @p1", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("p0", (Email ?? "").Trim().ToLower());
                cmd.Parameters.AddWithValue("p1", hash);
                object id = cmd.ExecuteScalar();
                return id == null || id == DBNull.Value ? Guid.Empty : (Guid)id;
            }
        }
    }
}
