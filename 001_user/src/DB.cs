/*
 * Runs parameterised SQL on the user database and maps the rows into the shared result types for
 * users, quotas, named settings, the application catalogue, domain shares, peer shares and
 * reseller sales. Every public call opens its own connection through Open, builds its command with
 * Command, which binds the values to @p0, @p1 … in the order given, and disposes both before
 * returning. Nothing is held between calls, and two statements share one round trip only when they
 * sit in the same command text. Columns read with a cast must hold a non-NULL value of that type.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Npgsql;

namespace user
{
    /// <summary>
    /// Data access to the "user" database (PostgreSQL, schema dbo, see 001_user/user.sql) through
    /// the connection string named "user". Users are found by their lower-case e-mail. Execute,
    /// Scalar and Query take the values of @p0, @p1 … in order; the other services' SQL runs through them.
    /// </summary>
    public static class DB
    {
        /// <summary>
        /// Every user lookup starts from this text and appends its own WHERE clause, which is why
        /// it ends in a space; the LEFT JOIN keeps users with no quota row, whose Quota and
        /// QuotaUsed then read as 0 through COALESCE.
        /// </summary>
        const string UserSelect = @"SELECT u.*, COALESCE(q.""Quota"", 0) AS ""Quota"", COALESCE(q.""Used"", 0) AS ""QuotaUsed""
            FROM dbo.""xaf_Users"" u LEFT JOIN dbo.""xaf_Quotas"" q ON q.""UserGuid"" = u.""UserGuid"" ";

        static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
            {
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Opens a new connection from the connectionStrings entry named "user"; the caller owns
        /// it, and every method here disposes it with using.
        /// </summary>
        static NpgsqlConnection Open()
        {
            NpgsqlConnection conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["user"].ConnectionString);
            conn.Open();
            return conn;
        }

        public static int Execute(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, values))
            {
                // The count of rows affected, which xaf_update_password and xaf_put_named_value2
                // test to learn whether their WHERE clause matched.
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, values))
            {
                // Only the first column of the first row is returned; ExecuteScalar gives null
                // when there is no row and DBNull.Value for a SQL NULL, and both become null here,
                // so callers test a single null.
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        public static DataTable Query(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, values))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd))
            {
                DataTable dt = new DataTable();
                // Fill reads every row into memory, so the returned table stays usable after the
                // connection is disposed.
                adapter.Fill(dt);
                return dt;
            }
        }

        public static List<T> Map<T>(DataTable dt, Func<DataRow, T> f)
        {
            // Applies f to each row in table order and returns a new list; an empty table gives an
            // empty list.
            return dt.Rows.Cast<DataRow>().Select(f).ToList();
        }

        static string Lower(string s)
        {
            return s == null ? null : s.Trim().ToLower();
        }

        #region Users
        /// <summary>
        /// Maps one row shaped by UserSelect into a DBUser; it needs the Quota and QuotaUsed
        /// columns the join adds, and each cast column, LastVisit included, must be non-NULL.
        /// </summary>
        public static DBUser GetUserFromDataRow(DataRow row)
        {
            DBUser u = new DBUser();
            u.UserGuid = (Guid)row["UserGuid"];
            u.DomainId = (Guid)row["DomainId"];
            u.EmailLowerCase = row["EmailLowerCase"] as string;
            u.FirstName = row["FirstName"] as string;
            u.LastName = row["LastName"] as string;
            u.Description = row["Description"] as string;
            u.AssignedServer = row["AssignedServer"] as string;
            u.IsRootAdmin = (bool)row["IsRootAdmin"];
            u.IsAdmin = (bool)row["IsAdmin"];
            u.IsDeleted = (bool)row["IsDeleted"];
            u.IsActivated = (bool)row["IsActivated"];
            u.LastVisit = (DateTime)row["LastVisit"];
            u.Created = (DateTime)row["Created"];
            u.Quota = (long)row["Quota"];
            u.QuotaUsed = (long)row["QuotaUsed"];
            return u;
        }

        static DBUser FirstUser(DataTable dt)
        {
            // Null when no row matched; when several match, only the first is used.
            return dt.Rows.Count == 0 ? null : GetUserFromDataRow(dt.Rows[0]);
        }

        public static DBUser xaf_get_user_by_guid(Guid UserGuid)
        {
            return FirstUser(Query(UserSelect + @"WHERE u.""UserGuid"" = @p0", UserGuid));
        }

        public static DBUser xaf_get_user_by_name(string Username)
        {
            // Username goes through Lower, so its case and surrounding spaces do not matter.
            return FirstUser(Query(UserSelect + @"WHERE u.""EmailLowerCase"" = @p0", Lower(Username)));
        }

        /// <summary>Guid.Empty when no user has this e-mail.</summary>
        public static Guid xaf_get_userid(string Username)
        {
            object o = Scalar(@"SELECT ""UserGuid"" FROM dbo.""xaf_Users"" WHERE ""EmailLowerCase"" = @p0", Lower(Username));
            // Also Guid.Empty when the column is NULL, since Scalar folds that into null as well.
            return o == null ? Guid.Empty : (Guid)o;
        }

        /// <summary>The user a token from xaf_add_activate_token belongs to, or Guid.Empty.</summary>
        public static Guid xaf_get_userid_by_pwdtoken(string Token)
        {
            // The token is matched exactly as stored, with no trimming or case folding.
            object o = Scalar(@"SELECT ""UserGuid"" FROM dbo.""xaf_ActivateTokens"" WHERE ""Token"" = @p0", Token);
            return o == null ? Guid.Empty : (Guid)o;
        }

        /// <summary>An MD5 of the user's stored password hash (hex), or null for no user.</summary>
        public static string xaf_get_password_hash_hash(Guid UserGuid)
        {
            string hash = Scalar(@"SELECT ""Password"" FROM dbo.""xaf_Users"" WHERE ""UserGuid"" = @p0", UserGuid) as string;
            // The stored value is hashed whatever its form, the "ADS:" prefix of a directory user
            // included, so the stored hash itself is not returned.
            return hash == null ? null : System.Web.Security.FormsAuthentication.HashPasswordForStoringInConfigFile(hash, "MD5");
        }

        /// <summary>The user's lower-case e-mail (the login name), or null.</summary>
        public static string xaf_get_username(Guid UserGuid)
        {
            return Scalar(@"SELECT ""EmailLowerCase"" FROM dbo.""xaf_Users"" WHERE ""UserGuid"" = @p0", UserGuid) as string;
        }

        public static bool isAdmin(Guid UserGuid)
        {
            // true.Equals is false both for a null result (no such user) and for a stored false,
            // so an unknown GUID is never an admin.
            return true.Equals(Scalar(@"SELECT ""IsAdmin"" FROM dbo.""xaf_Users"" WHERE ""UserGuid"" = @p0", UserGuid));
        }

        /// <summary>True when both e-mails name users of the same domain.</summary>
        public static bool same_domain(string Username1, string Username2)
        {
            // The cross join yields one boolean row only when both e-mails exist; if either is
            // missing Scalar returns null and the result is false.
            return true.Equals(Scalar(@"SELECT a.""DomainId"" = b.""DomainId"" FROM dbo.""xaf_Users"" a, dbo.""xaf_Users"" b
                WHERE a.""EmailLowerCase"" = @p0 AND b.""EmailLowerCase"" = @p1", Lower(Username1), Lower(Username2)));
        }

        /// <summary>Users of every domain whose e-mail contains the pattern.</summary>
        public static DataTable get_users_by_pattern(string Pattern)
        {
            return Query(UserSelect + @"WHERE strpos(u.""EmailLowerCase"", @p0) > 0 ORDER BY u.""EmailLowerCase""", Lower(Pattern));
        }

        public static DataTable xaf_get_users_by_domain(Guid DomainId)
        {
            return Query(UserSelect + @"WHERE u.""DomainId"" = @p0 ORDER BY u.""Created""", DomainId);
        }

        /// <summary>Marks the domain's user deleted (Delete true) or not deleted (Delete false).</summary>
        public static void delete_user(string Email, Guid DomainId, bool Delete)
        {
            // Soft delete only: the row stays and IsDeleted flips, and the e-mail must belong to
            // DomainId, so a user of another domain is left alone.
            Execute(@"UPDATE dbo.""xaf_Users"" SET ""IsDeleted"" = @p2 WHERE ""EmailLowerCase"" = @p0 AND ""DomainId"" = @p1",
                Lower(Email), DomainId, Delete);
        }

        public static void xaf_update_user(Guid UserGuid, string Email, string EmailLowerCase, string Description)
        {
            // EmailLowerCase is written as given, not through Lower, so the caller must pass the
            // lowered form for the lookups by e-mail to find the user.
            Execute(@"UPDATE dbo.""xaf_Users"" SET ""Email"" = @p1, ""EmailLowerCase"" = @p2, ""Description"" = @p3 WHERE ""UserGuid"" = @p0",
                UserGuid, Email, EmailLowerCase, Description);
        }

        public static void xaf_update_username(Guid UserGuid, string FirstName, string LastName)
        {
            Execute(@"UPDATE dbo.""xaf_Users"" SET ""FirstName"" = @p1, ""LastName"" = @p2 WHERE ""UserGuid"" = @p0",
                UserGuid, FirstName, LastName);
        }

        /// <summary>Throws when the old hash does not match the stored one.</summary>
        public static void xaf_update_password(Guid UserGuid, string OldPasswordHash, string NewPasswordHash)
        {
            // The old hash is part of the WHERE clause, so a wrong old password updates no row and
            // zero rows becomes the FAILED_DONOTMATCH exception; an unknown UserGuid also gives
            // zero rows and the same exception.
            if (0 == Execute(@"UPDATE dbo.""xaf_Users"" SET ""Password"" = @p2 WHERE ""UserGuid"" = @p0 AND ""Password"" = @p1",
                UserGuid, OldPasswordHash, NewPasswordHash))
            {
                throw new Exception(FAILED_REASON.FAILED_DONOTMATCH.ToString("f"));
            }
        }

        public static void xaf_reset_password(Guid UserGuid, string NewPasswordHash)
        {
            // No check on the old value; an unknown GUID updates nothing and raises nothing.
            Execute(@"UPDATE dbo.""xaf_Users"" SET ""Password"" = @p1 WHERE ""UserGuid"" = @p0", UserGuid, NewPasswordHash);
        }

        public static void xaf_add_activate_token(Guid UserGuid, string Token)
        {
            // Records the token with its user and the local creation time;
            // xaf_get_userid_by_pwdtoken reads the user back from it.
            Execute(@"INSERT INTO dbo.""xaf_ActivateTokens"" (""Token"", ""UserGuid"", ""Created"") VALUES (@p0, @p1, @p2)",
                Token, UserGuid, DateTime.Now);
        }
        #endregion

        #region Quota
        static QuotaResult QuotaFromRow(DataRow row)
        {
            // Reads a xaf_Quotas row, either from a SELECT or from the RETURNING clause of the
            // delta update, so both must carry these four columns.
            QuotaResult qr = new QuotaResult();
            qr.Success = true;
            qr.Quota = (long)row["Quota"];
            qr.Used = (long)row["Used"];
            qr.TotalFile = (long)row["TotalFile"];
            qr.TotalDir = (long)row["TotalDir"];
            return qr;
        }

        /// <summary>A user or domain with no quota row reads as quota 0, used 0.</summary>
        public static QuotaResult xaf_get_quota_by_user(Guid UserGuid)
        {
            DataTable dt = Query(@"SELECT * FROM dbo.""xaf_Quotas"" WHERE ""UserGuid"" = @p0", UserGuid);
            // A missing row is still a success, with TotalFile and TotalDir at 0 as well.
            return dt.Rows.Count == 0 ? new QuotaResult { Success = true } : QuotaFromRow(dt.Rows[0]);
        }

        public static void xaf_set_quota(Guid UserGuid, long Quota)
        {
            // Upsert on UserGuid: a new row starts with no usage, while an existing row keeps
            // Used, TotalFile and TotalDir and only has Quota replaced.
            Execute(@"INSERT INTO dbo.""xaf_Quotas"" (""UserGuid"", ""Quota"", ""Used"", ""TotalFile"", ""TotalDir"") VALUES (@p0, @p1, 0, 0, 0)
                ON CONFLICT (""UserGuid"") DO UPDATE SET ""Quota"" = EXCLUDED.""Quota""", UserGuid, Quota);
        }

        /// <summary>
        /// Adds the deltas to an existing quota row and returns it; fails (FAILED_USRNF) when the user
        /// or domain has no quota row, so callers charge the domain instead.
        /// </summary>
        public static QuotaResult xaf_set_quota_delta_usage_by_user(Guid UserGuid, long UsedDelta, int FileDelta, int DirDelta)
        {
            // Update and read-back are one statement through RETURNING, so the figures returned
            // already include the deltas; negative deltas subtract, e.g. UsedDelta -4096 on Used
            // 10000 returns Used 5904.
            DataTable dt = Query(@"UPDATE dbo.""xaf_Quotas"" SET ""Used"" = ""Used"" + @p1, ""TotalFile"" = ""TotalFile"" + @p2,
                ""TotalDir"" = ""TotalDir"" + @p3 WHERE ""UserGuid"" = @p0 RETURNING *", UserGuid, UsedDelta, FileDelta, DirDelta);
            // No row updated means this GUID has no quota row; Success stays false.
            if (dt.Rows.Count == 0)
            {
                QuotaResult r = new QuotaResult();
                r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
                return r;
            }
            return QuotaFromRow(dt.Rows[0]);
        }

        /// <summary>Success when the GUID is a known user, whose folder sizes are then recorded.</summary>
        public static Result xaf_has_quota_activity(Guid UserGuid, string Path)
        {
            Result r = new Result();
            // Success means the SELECT found a row; a GUID that is only a domain id, with no user
            // row, fails with FAILED_USRNF.
            r.Success = null != Scalar(@"SELECT 1 FROM dbo.""xaf_Users"" WHERE ""UserGuid"" = @p0", UserGuid);
            if (!r.Success) r.Reason = FAILED_REASON.FAILED_USRNF.ToString("f");
            return r;
        }

        /// <summary>Records the folder's size; the previous size moves to OldSize.</summary>
        public static void xaf_add_quota_activity(Guid UserGuid, string Path, long Size)
        {
            // Upsert on (UserGuid, Path): the first record of a folder has OldSize 0 and both
            // dates set to now, and each later one moves the stored NewSize and its date into the
            // Old columns, e.g. sizes 100 then 250 leave OldSize 100 and NewSize 250.
            Execute(@"INSERT INTO dbo.""xaf_QuotaActivities"" AS a (""UserGuid"", ""Path"", ""OldSize"", ""OldSizeDate"", ""NewSize"", ""NewSizeDate"")
                VALUES (@p0, @p1, 0, @p3, @p2, @p3) ON CONFLICT (""UserGuid"", ""Path"") DO UPDATE SET ""OldSize"" = a.""NewSize"",
                ""OldSizeDate"" = a.""NewSizeDate"", ""NewSize"" = EXCLUDED.""NewSize"", ""NewSizeDate"" = EXCLUDED.""NewSizeDate""",
                UserGuid, Path, Size, DateTime.Now);
        }

        public static QuotaGuidsResult xaf_get_all_domainid()
        {
            QuotaGuidsResult r = new QuotaGuidsResult();
            // A domain appears once and only when it has at least one user row, deleted users
            // included.
            r.Guids = Map(Query(@"SELECT DISTINCT ""DomainId"" FROM dbo.""xaf_Users"""), row => (Guid)row[0]);
            r.Success = true;
            return r;
        }
        #endregion

        #region Named values
        /// <summary>The user's values under Tag; Name "*" (or null) means every name.</summary>
        public static List<NamedValue> xaf_get_named_value_byuid(Guid UserGuid, string Name, string Tag)
        {
            string sql = @"SELECT * FROM dbo.""xaf_NamedValues"" WHERE ""UserGuid"" = @p0 AND ""Tag"" = @p1";
            // @p2 is always passed, so Name keeps the third position whether or not this clause is
            // added, and the rows come back sorted by name.
            if (Name != null && Name != "*") sql += @" AND ""Name"" = @p2";
            return Map(Query(sql + @" ORDER BY ""Name""", UserGuid, Tag, Name), row =>
            {
                NamedValue nv = new NamedValue();
                nv.Name = row["Name"] as string;
                nv.Value = row["Value"] as string;
                nv.NvGuid = (Guid)row["NvGuid"];
                nv.LastAccessTime = (DateTime)row["LastAccessTime"];
                return nv;
            });
        }

        /// <summary>Sets the value of Name under Tag for the user (adding it if new); returns the rows written.</summary>
        public static int xaf_put_named_value2(Guid UserGuid, string Name, string Value, string Tag)
        {
            DateTime now = DateTime.Now;
            // Update first and return its count; only when no row has this owner, name and tag is
            // a row inserted, with a fresh NvGuid bound as @p5 and the same timestamp as the
            // update.
            int n = Execute(@"UPDATE dbo.""xaf_NamedValues"" SET ""Value"" = @p2, ""LastAccessTime"" = @p4
                WHERE ""UserGuid"" = @p0 AND ""Name"" = @p1 AND ""Tag"" = @p3", UserGuid, Name, Value, Tag, now);
            if (n > 0) return n;
            return Execute(@"INSERT INTO dbo.""xaf_NamedValues"" (""NvGuid"", ""UserGuid"", ""Name"", ""Value"", ""Tag"", ""LastAccessTime"")
                VALUES (@p5, @p0, @p1, @p2, @p3, @p4)", UserGuid, Name, Value, Tag, now, Guid.NewGuid());
        }

        /// <summary>Deletes the user's values under Tag; "*" (or null) as Name, or "*", "" or null as Value, matches any.</summary>
        public static int xaf_delete_named_value(Guid UserGuid, string Name, string Tag, string Value)
        {
            string sql = @"DELETE FROM dbo.""xaf_NamedValues"" WHERE ""UserGuid"" = @p0 AND ""Tag"" = @p1";
            if (Name != null && Name != "*") sql += @" AND ""Name"" = @p2";
            // Both filters keep fixed positions @p2 and @p3, so the same four values are passed
            // whichever clauses are added; Name "*" with Value null deletes every value the owner
            // has under Tag.
            if (!string.IsNullOrEmpty(Value) && Value != "*") sql += @" AND ""Value"" = @p3";
            return Execute(sql, UserGuid, Tag, Name, Value);
        }
        #endregion

        #region Catalogue
        /// <summary>The applications, or the storage services, the install offers.</summary>
        public static List<AppNode> xaf_enum_apps(bool Storage)
        {
            // IsStorage chooses between the two catalogues.
            return Map(Query(@"SELECT * FROM dbo.""xaf_Applications"" WHERE ""IsStorage"" = @p0 ORDER BY ""Name""", Storage), row =>
            {
                AppNode node = new AppNode();
                node.Uid = (Guid)row["Uid"];
                node.Name = row["Name"] as string;
                node.IconUrl = row["IconUrl"] as string;
                node.ActionUrl = row["ActionUrl"] as string;
                node.SignupUrl = row["SignupUrl"] as string;
                node.Help = row["Help"] as string;
                node.Description = row["Description"] as string;
                return node;
            });
        }
        #endregion

        #region Domain shares
        public static Guid xaf_add_share(string Name, Guid Publisher, string DirLocation, bool WillExpire, DateTime Expire, Guid DomainId)
        {
            // The share id is made here, not by the database, and returned so the caller can
            // attach ACLs with xaf_add_share_acl.
            Guid ShareUid = Guid.NewGuid();
            Execute(@"INSERT INTO dbo.""xaf_Shares"" (""ShareUid"", ""ShareName"", ""Publisher"", ""DirLocation"", ""CreateTime"", ""WillExpire"", ""ExpireTime"", ""DomainId"")
                VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", ShareUid, Name, Publisher, DirLocation, DateTime.Now, WillExpire, Expire, DomainId);
            return ShareUid;
        }

        /// <summary>Deletes the publisher's share and its ACLs.</summary>
        public static void xaf_delete_share(Guid ShareUid, Guid Publisher)
        {
            // Both DELETEs run in one command; the ACLs go first while the share row still exists
            // for the sub-select, and both filter on Publisher, so another user's ShareUid removes
            // nothing.
            Execute(@"DELETE FROM dbo.""xaf_ShareACLs"" WHERE ""ShareUid"" IN (SELECT ""ShareUid"" FROM dbo.""xaf_Shares"" WHERE ""ShareUid"" = @p0 AND ""Publisher"" = @p1);
                DELETE FROM dbo.""xaf_Shares"" WHERE ""ShareUid"" = @p0 AND ""Publisher"" = @p1", ShareUid, Publisher);
        }

        /// <summary>The shares the user published.</summary>
        public static List<Share> xaf_enum_share(Guid Publisher)
        {
            return Map(Query(@"SELECT * FROM dbo.""xaf_Shares"" WHERE ""Publisher"" = @p0 ORDER BY ""CreateTime""", Publisher), row =>
            {
                Share s = new Share();
                s.ShareUid = (Guid)row["ShareUid"];
                s.ShareName = row["ShareName"] as string;
                s.Publisher = (Guid)row["Publisher"];
                s.DirLocation = row["DirLocation"] as string;
                s.CreateTime = (DateTime)row["CreateTime"];
                s.ExpireTime = (DateTime)row["ExpireTime"];
                s.DomainId = (Guid)row["DomainId"];
                return s;
            });
        }

        /// <summary>
        /// The ACL rows naming the user or the user's domain (ALL_USERS), with their shares, ordered
        /// by share and allow rows first. CanShare follows the share's expiry: 8888-08-08 with an odd second.
        /// </summary>
        public static List<ShareForSys> xaf_enum_share_by_user(Guid UserGuid)
        {
            // A domain-wide row carries the domain's GUID in UserUid, found through the user's own
            // row by the sub-select, so one share can come back once per row that applies to the
            // user.
            return Map(Query(@"SELECT s.*, a.""AllowDeny"", a.""CanRead"", a.""CanWrite"" FROM dbo.""xaf_ShareACLs"" a
                JOIN dbo.""xaf_Shares"" s ON s.""ShareUid"" = a.""ShareUid""
                WHERE a.""UserUid"" = @p0 OR a.""UserUid"" = (SELECT ""DomainId"" FROM dbo.""xaf_Users"" WHERE ""UserGuid"" = @p0)
                ORDER BY s.""ShareUid"", a.""AllowDeny"" DESC", UserGuid), row =>
            {
                ShareForSys s = new ShareForSys();
                s.ShareUid = (Guid)row["ShareUid"];
                s.AllowDeny = (bool)row["AllowDeny"];
                s.CanRead = (bool)row["CanRead"];
                s.CanWrite = (bool)row["CanWrite"];
                s.ShareName = row["ShareName"] as string;
                s.CreateDate = (DateTime)row["CreateTime"];
                s.Expiration = (DateTime)row["ExpireTime"];
                // Example: an expiry of 8888-08-08 00:00:01 gives CanShare true, 00:00:02 gives
                // false, and any other date gives false.
                s.CanShare = s.Expiration.Date == new DateTime(8888, 8, 8) && (s.Expiration.Second & 1) == 1;
                s.DomainId = (Guid)row["DomainId"];
                s.PublisherId = (Guid)row["Publisher"];
                s.Dir = row["DirLocation"] as string;
                return s;
            });
        }

        /// <summary>Sets the user's (or, with a domain GUID, all users') rights on the share; the latest call wins.</summary>
        public static void xaf_add_share_acl(Guid ShareUid, Guid UserUid, bool AllowDeny, bool CanWrite, bool CanRead, Guid DomainId)
        {
            // Upsert on (ShareUid, UserUid): a second grant for the same user or domain overwrites
            // the rights of the existing row, which keeps its PkId.
            Execute(@"INSERT INTO dbo.""xaf_ShareACLs"" (""ShareUid"", ""UserUid"", ""AllowDeny"", ""CanWrite"", ""CanRead"", ""DomainId"")
                VALUES (@p0, @p1, @p2, @p3, @p4, @p5) ON CONFLICT (""ShareUid"", ""UserUid"") DO UPDATE SET ""AllowDeny"" = EXCLUDED.""AllowDeny"",
                ""CanWrite"" = EXCLUDED.""CanWrite"", ""CanRead"" = EXCLUDED.""CanRead"", ""DomainId"" = EXCLUDED.""DomainId""",
                ShareUid, UserUid, AllowDeny, CanWrite, CanRead, DomainId);
        }

        public static void xaf_delete_share_acl(Guid UserUid, Guid ShareUid)
        {
            // Removes only the row for this exact GUID; rights that come from another row, such as
            // the domain's, remain.
            Execute(@"DELETE FROM dbo.""xaf_ShareACLs"" WHERE ""UserUid"" = @p0 AND ""ShareUid"" = @p1", UserUid, ShareUid);
        }

        static List<ShareACL> ShareACLs(string where, Guid Uid)
        {
            return Map(Query(@"SELECT a.*, u.""FirstName"", u.""LastName"", u.""EmailLowerCase"" FROM dbo.""xaf_ShareACLs"" a
                LEFT JOIN dbo.""xaf_Users"" u ON u.""UserGuid"" = a.""UserUid"" WHERE " + where + @" ORDER BY a.""PkId""", Uid), row =>
            {
                ShareACL acl = new ShareACL();
                acl.PkId = (long)row["PkId"];
                acl.ShareUid = (Guid)row["ShareUid"];
                acl.UserUid = (Guid)row["UserUid"];
                acl.AllowDeny = (bool)row["AllowDeny"];
                acl.CanWrite = (bool)row["CanWrite"];
                acl.CanRead = (bool)row["CanRead"];
                acl.FirstName = row["FirstName"] as string;
                acl.LastName = row["LastName"] as string;
                acl.Email = row["EmailLowerCase"] as string;
                return acl;
            });
        }

        public static List<ShareACL> xaf_enum_share_acl_by_share(Guid ShareUid)
        {
            return ShareACLs(@"a.""ShareUid"" = @p0", ShareUid);
        }

        public static List<ShareACL> xaf_enum_share_acl_by_user(Guid UserUid)
        {
            return ShareACLs(@"a.""UserUid"" = @p0", UserUid);
        }
        #endregion

        #region Peer shares
        public static Guid xaf_peer_add_share(string Name, Guid OwnerUid, string PathLocation, bool IsDir, bool WillExpire, DateTime Expire,
            string Memo, string Password, long FileSize)
        {
            Guid ShareUid = Guid.NewGuid();
            Execute(@"INSERT INTO dbo.""xaf_PeerShares"" (""ShareUid"", ""ShareName"", ""OwnerUid"", ""PathLocation"", ""IsDir"", ""CreateTime"",
                ""WillExpire"", ""ExpireTime"", ""Memo"", ""Password"", ""FileSize"") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)",
                ShareUid, Name, OwnerUid, PathLocation, IsDir, DateTime.Now, WillExpire, Expire, Memo, Password, FileSize);
            return ShareUid;
        }

        /// <summary>Deletes the owner's share of this path and its ACLs.</summary>
        public static void xaf_peer_delete_share(Guid OwnerUid, string PathLocation)
        {
            // Deletes by owner and path, not by ShareUid, so every share the owner made of this
            // path goes, its ACLs removed first in the same command.
            Execute(@"DELETE FROM dbo.""xaf_PeerShareACLs"" WHERE ""ShareUid"" IN (SELECT ""ShareUid"" FROM dbo.""xaf_PeerShares"" WHERE ""OwnerUid"" = @p0 AND ""PathLocation"" = @p1);
                DELETE FROM dbo.""xaf_PeerShares"" WHERE ""OwnerUid"" = @p0 AND ""PathLocation"" = @p1", OwnerUid, PathLocation);
        }

        public static List<PeerShare> xaf_peer_owner_enum_share(Guid OwnerUid)
        {
            return Map(Query(@"SELECT * FROM dbo.""xaf_PeerShares"" WHERE ""OwnerUid"" = @p0 ORDER BY ""CreateTime""", OwnerUid), row =>
            {
                PeerShare s = new PeerShare();
                s.ShareUid = (Guid)row["ShareUid"];
                s.ShareName = row["ShareName"] as string;
                s.OwnerUid = (Guid)row["OwnerUid"];
                s.PathLocation = row["PathLocation"] as string;
                s.IsDir = (bool)row["IsDir"];
                s.CreateTime = (DateTime)row["CreateTime"];
                s._expire = (DateTime)row["ExpireTime"];
                s.Memo = row["Memo"] as string;
                s.Password = row["Password"] as string;
                return s;
            });
        }

        /// <summary>Grants the e-mail rights on the share (replacing an earlier grant) and returns the grant's PkId.</summary>
        public static Guid xaf_peer_add_share_acl(Guid ShareUid, string UserEmail, bool CanWrite, bool CanRead, bool CanDelete, string Password, DateTime Expiration)
        {
            // The new Guid in @p0 is used only when the e-mail has no grant on this share yet; on
            // conflict the existing row keeps its PkId and RETURNING hands that back, so repeated
            // grants return the same id. UserEmail is stored as given, while the receiver lookup
            // uses the lowered form.
            return (Guid)Scalar(@"INSERT INTO dbo.""xaf_PeerShareACLs"" (""PkId"", ""ShareUid"", ""UserEmail"", ""CanWrite"", ""CanRead"", ""CanDelete"", ""Password"", ""Expiration"")
                VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7) ON CONFLICT (""ShareUid"", ""UserEmail"") DO UPDATE SET ""CanWrite"" = EXCLUDED.""CanWrite"",
                ""CanRead"" = EXCLUDED.""CanRead"", ""CanDelete"" = EXCLUDED.""CanDelete"", ""Password"" = EXCLUDED.""Password"", ""Expiration"" = EXCLUDED.""Expiration""
                RETURNING ""PkId""", Guid.NewGuid(), ShareUid, UserEmail, CanWrite, CanRead, CanDelete, Password, Expiration);
        }

        public static void xaf_peer_delete_share_acl(Guid ShareUid, string UserEmail)
        {
            // The e-mail must match the stored text exactly.
            Execute(@"DELETE FROM dbo.""xaf_PeerShareACLs"" WHERE ""ShareUid"" = @p0 AND ""UserEmail"" = @p1", ShareUid, UserEmail);
        }

        /// <summary>
        /// Fills the fields every PeerShareACL type has and returns the same object, so a caller
        /// can go on setting its own fields. MineExpired is worked out from local time at read time
        /// and does not change afterwards.
        /// </summary>
        static T PeerACL<T>(DataRow row, T acl) where T : PeerShareACL
        {
            acl.PkId = (Guid)row["PkId"];
            acl.ShareUid = (Guid)row["ShareUid"];
            acl.UserEmail = row["UserEmail"] as string;
            acl.CanWrite = (bool)row["CanWrite"];
            acl.CanRead = (bool)row["CanRead"];
            acl.CanDelete = (bool)row["CanDelete"];
            acl.Password = row["Password"] as string;
            acl._expiration = (DateTime)row["Expiration"];
            acl.MineExpired = acl._expiration < DateTime.Now;
            return acl;
        }

        public static List<PeerShareACL> xaf_peer_enum_share_acl_by_share(Guid ShareUid)
        {
            return Map(Query(@"SELECT * FROM dbo.""xaf_PeerShareACLs"" WHERE ""ShareUid"" = @p0 ORDER BY ""UserEmail""", ShareUid),
                row => PeerACL(row, new PeerShareACL()));
        }

        /// <summary>The grants to this e-mail, each with its share and the owner's name and e-mail.</summary>
        public static List<PeerShareReceived> xaf_peer_enum_share_acl_by_receiver_email(string UserEmail)
        {
            // The share's Password is renamed SharePassword because a.* already brings the grant's
            // own Password; the LEFT JOIN leaves the owner's name and e-mail null when the owner
            // has no user row.
            return Map(Query(@"SELECT a.*, s.""ShareName"", s.""PathLocation"", s.""IsDir"", s.""CreateTime"", s.""WillExpire"", s.""ExpireTime"",
                s.""Memo"", s.""Password"" AS ""SharePassword"", s.""FileSize"", s.""OwnerUid"", u.""FirstName"", u.""LastName"", u.""EmailLowerCase""
                FROM dbo.""xaf_PeerShareACLs"" a JOIN dbo.""xaf_PeerShares"" s ON s.""ShareUid"" = a.""ShareUid""
                LEFT JOIN dbo.""xaf_Users"" u ON u.""UserGuid"" = s.""OwnerUid"" WHERE a.""UserEmail"" = @p0 ORDER BY s.""CreateTime""", Lower(UserEmail)), row =>
            {
                PeerShareReceived r = PeerACL(row, new PeerShareReceived());
                r.ShareName = row["ShareName"] as string;
                r.PathLocation = row["PathLocation"] as string;
                r.IsDir = (bool)row["IsDir"];
                r.CreateTime = (DateTime)row["CreateTime"];
                r._expire2 = (DateTime)row["ExpireTime"];
                // A share counts as expired only when WillExpire is set and its time has passed;
                // the grant's own expiry is MineExpired, set in PeerACL.
                r.ShareExpired = (bool)row["WillExpire"] && r._expire2 < DateTime.Now;
                r.Memo = row["Memo"] as string;
                r.SharePassword = row["SharePassword"] as string;
                r.FirstName = row["FirstName"] as string;
                r.LastName = row["LastName"] as string;
                r.OwnerEmail = row["EmailLowerCase"] as string;
                r.OwnerUid = (Guid)row["OwnerUid"];
                r.FileSize = (long)row["FileSize"];
                return r;
            });
        }
        #endregion

        /// <summary>Inserts one dbo.xaf_ResellerSale row, the arguments in column order, then the payment ticket.</summary>
        public static void txt_insert_reseller_sale(Guid SaleId, Guid SellById, string ContractName, int UserPlan, int StoragePlan,
            string ProductType, string RecurringPeriod, DateTime NextPayDay, bool IsActive, DateTime CreateDate, string Memo, string Price,
            bool IsSellToEndUser, Guid SellToId, DateTime ExpireDate, bool IsSuspended, bool IsTerminated, int SaleType, string Ticket)
        {
            // Values bind by position, so adding a column means adding it to the column list, the
            // next @p number and the same spot in the arguments.
            Execute(@"INSERT INTO dbo.""xaf_ResellerSale"" (""SaleId"", ""SellById"", ""ContractName"", ""UserPlan"", ""StoragePlan"", ""ProductType"",
                ""RecurringPeriod"", ""NextPayDay"", ""IsActive"", ""CreateDate"", ""Memo"", ""Price"", ""IsSellToEndUser"", ""SellToId"", ""ExpireDate"",
                ""IsSuspended"", ""IsTerminated"", ""SaleType"", ""Ticket"") VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12,
                @p13, @p14, @p15, @p16, @p17, @p18)", SaleId, SellById, ContractName, UserPlan, StoragePlan, ProductType, RecurringPeriod, NextPayDay,
                IsActive, CreateDate, Memo, Price, IsSellToEndUser, SellToId, ExpireDate, IsSuspended, IsTerminated, SaleType, Ticket);
        }
    }
}
