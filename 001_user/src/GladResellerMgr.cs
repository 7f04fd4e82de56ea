using System;
using System.Configuration;
using System.Web.Security;
using Npgsql;

namespace user
{
    /// <summary>Resellers (dbo."xaf_Resellers", 001_user/user.sql).</summary>
    public static class GladResellerMgr
    {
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
