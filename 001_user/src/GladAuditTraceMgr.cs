/*
 * Keeps the tenant's audit trail of admin operations in one table and searches it. AddAuditTrace
 * looks up the user's current e-mail and name, then inserts them with the action name, trace text
 * and UTC time. Search turns the caller's field name into a column through Fields, builds a match
 * clause for that column, and returns one page of the domain's rows from Earliest on, newest
 * first. Nothing is shared between the two calls except the table.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace user
{
    /// <summary>The admin operations the audit trail records (stored by name).</summary>
    public enum AuditAction
    {
        /// <summary>
        /// Rows keep the name from ToString, so renaming a member means older rows no longer match
        /// the new name in an action search.
        /// </summary>
        PUBLISH_TEMPLATEFOLDER, EDIT_TEMPLATEFOLDER, UNPUBLISH_TEMPLATEFOLDER, ADD_GUEST_USER, DELETE_GUEST_USER,
        SHARETOEMAIL_EXECUTED, STOP_SHARE, START_SHARE, PURGE_SHARE, FILE_REQUEST_CREATE, FILE_REQUEST_UPDATE,
        FILE_REQUEST_EMAIL, FILE_REQUEST_DELETE, ADD_USER, DELETE_USER, ADD_GROUP, EDIT_GROUP, DELETE_GROUP,
        EDIT_DIGITALADMIN_LIST, PAGE_USER_SETTINGS, CREATE_VERSIONFOLDER, EDIT_CLOUDSTORAGE_ADMIN_SETTINGS,
        EDIT_LOCALSTORAGE_ADMIN_SETTINGS, ENABLE_PUBLIC_LINK_ADMIN_SETTINGS, DISABLE_PUBLIC_LINK_ADMIN_SETTINGS,
        FAIL_WEBAPP_LOGIN, SUCCESS_WEBAPP_LOGIN, FAIL_CLIENT_LOGIN, SUCCESS_CLIENT_LOGIN, ADD_USERGROUP_FOR_WEBAPP,
        DELETE_USERGROUP_FOR_WEBAPP, ADD_USERGROUP_FOR_CLIENT, DELETE_USERGROUP_FOR_CLIENT,
        CHANGE_ACTIVEDIRECTORY_SETTING, DOWLOAD_SHAREFILE, SYNC_USER_INFO, DEVICE_DISABLE, DEVICE_FORCE_SIGNOUT,
        AUDIT_DELETE_PUBURL, AUDIT_DELETE_REQUEST_FILE, AUDIT_DELETE_SHARE_FOLDER
    }

    /// <summary>One audit trail row; TraceTime is UTC (round-trip format).</summary>
    public class GladAuditEntry
    {
        public string Action { get; set; }
        public string Trace { get; set; }
        /// <summary>
        /// Search never fills TraceLocalTime.
        /// </summary>
        public string TraceTime { get; set; }
        public string TraceLocalTime { get; set; }
        public string UserEmail { get; set; }
        public string FullName { get; set; }
    }

    /// <summary>The tenant's audit trail (table xaf_AuditTraces).</summary>
    public static class GladAuditTraceMgr
    {
        /// <summary>
        /// Keys are the field names callers pass, matched ignoring case, and values are column
        /// names, so "Traces" selects the Trace column.
        /// </summary>
        static readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "useremail", "UserEmail" }, { "fullname", "FullName" }, { "traces", "Trace" }, { "action", "Action" }
        };

        /// <summary>Records an operation of the user (its e-mail and name as they are now).</summary>
        public static void AddAuditTrace(Guid DomainId, Guid UserId, AuditAction Action, string Trace)
        {
            // An unknown user leaves e-mail and name null; otherwise the name is first and last
            // name joined by a space and trimmed, so a blank last name leaves no trailing space.
            SingleUser su = GladUserMgr.GetUserObject(UserId);
            AdminDB.Execute(@"INSERT INTO dbo.""xaf_AuditTraces"" (""DomainId"", ""UserId"", ""UserEmail"", ""FullName"", ""Action"", ""Trace"", ""TraceTime"")
                VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", DomainId, UserId, su == null ? null : su.Email,
                su == null ? null : (su.FirstName + " " + su.LastName).Trim(), Action.ToString(), Trace ?? "", DateTime.UtcNow);
        }

        /// <summary>
        /// The domain's entries since Earliest, newest first, Start/Count paged: the action field
        /// matches the action name exactly, the others contain the term (an empty term matches all).
        /// Null for an unknown field.
        /// </summary>
        public static List<GladAuditEntry> Search(Guid DomainId, Guid UserId, string Field, string Term, int Start, int Count, DateTime Earliest)
        {
            string col = AdminDB.Column(Fields, Field);
            if (col == null)
                return null;
            // For the action field an empty term matches only an empty action. For other fields a
            // NULL column counts as empty text.
            string match = col == "Action" ? @"lower(""Action"") = lower(@p1)" : @"strpos(lower(COALESCE(""" + col + @""", '')), lower(@p1)) > 0";
            // Earliest goes to UTC to compare with the stored UTC times. Start is a row offset,
            // not a page number. Each read time is marked UTC so the "o" format ends in Z.
            return AdminDB.Query(@"SELECT * FROM dbo.""xaf_AuditTraces"" WHERE ""DomainId"" = @p0 AND " + match +
                @" AND ""TraceTime"" >= @p2 ORDER BY ""TraceTime"" DESC OFFSET @p3 LIMIT @p4",
                row => new GladAuditEntry
                {
                    Action = AdminDB.Text(row, "Action"),
                    Trace = AdminDB.Text(row, "Trace"),
                    TraceTime = DateTime.SpecifyKind((DateTime)row["TraceTime"], DateTimeKind.Utc).ToString("o"),
                    UserEmail = AdminDB.Text(row, "UserEmail"),
                    FullName = AdminDB.Text(row, "FullName")
                }, DomainId, Term ?? "", Earliest.ToUniversalTime(), Start, Count);
        }
    }
}
