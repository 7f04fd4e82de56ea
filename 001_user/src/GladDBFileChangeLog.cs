/*
 * Writes and queries the xaf_FileChangeLogs table. AddChangeLogEntry stamps each row with the
 * current UTC time. The six public searches differ only in the user filter, exact or contains
 * matching, and whether the range is given or counted back in days; all of them funnel into Find.
 * Find checks the field, builds the match clause, converts the range to UTC, and maps each row,
 * newest first, into a GladFileChangeEntry.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace user
{
    /// <summary>One file change log row; TraceTime is UTC (round-trip format), TraceLocalTime this server's local time.</summary>
    public class GladFileChangeEntry
    {
        public string Action { get; set; }
        public string FileName { get; set; }
        public string ResolvedFileName { get; set; }
        public string Trace { get; set; }
        public string TraceTime { get; set; }
        public string TraceLocalTime { get; set; }
        public string UserEmail { get; set; }
        public string HostId { get; set; }
        public string AbbrevName { get; set; }
        public string UserId { get; set; }
    }

    /// <summary>
    /// The file change log of every domain (table xaf_FileChangeLogs): who did what to which file,
    /// from which client. Search* look at one user's entries, SearchDomain* at the domain's; the
    /// *Ex forms take a time range, the others the last Days days. The field is UserName (the
    /// e-mail), ResolvedFileName or action; the Exact forms match it whole (case-insensitive), the
    /// others contain it; an empty term matches all.
    /// </summary>
    public static class GladDBFileChangeLog
    {
        /// <summary>
        /// Keys are the field names callers pass, matched in any case; for example, "username"
        /// selects the UserEmail column.
        /// </summary>
        static readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "UserName", "UserEmail" }, { "ResolvedFileName", "ResolvedFileName" }, { "action", "Action" }
        };

        public static void AddChangeLogEntry(string DomainId, string UserEmail, string UserId, string Action, string FileName,
            string ResolvedUserId, string ResolvedFileName, string Trace, string HostId, string AbbrevName)
        {
            // DomainId and UserId must be Guid text, or new Guid throws before the insert;
            // ResolvedUserId is stored as given. TraceTime is UTC, which Find relies on when it
            // converts its range.
            AdminDB.Execute(@"INSERT INTO dbo.""xaf_FileChangeLogs"" (""DomainId"", ""UserEmail"", ""UserId"", ""Action"", ""FileName"",
                ""ResolvedUserId"", ""ResolvedFileName"", ""Trace"", ""HostId"", ""AbbrevName"", ""TraceTime"")
                VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10)", new Guid(DomainId), UserEmail, new Guid(UserId), Action,
                FileName, ResolvedUserId, ResolvedFileName, Trace, HostId, AbbrevName, DateTime.UtcNow);
        }

        public static List<GladFileChangeEntry> Search(Guid DomainId, Guid UserId, string Field, string Term, int Start, int Count, int Days)
        {
            // The range runs from Days days before now up to now, in local time; Days 7 at 10:00
            // covers from 10:00 seven days earlier.
            return SearchEx(DomainId, UserId, Field, Term, Start, Count, DateTime.Now.AddDays(-Days), DateTime.Now);
        }

        public static List<GladFileChangeEntry> SearchEx(Guid DomainId, Guid UserId, string Field, string Term, int Start, int Count, DateTime From, DateTime To)
        {
            return Find(DomainId, UserId, Field, Term, false, Start, Count, From, To);
        }

        public static List<GladFileChangeEntry> SearchDomain(Guid DomainId, string Field, string Term, int Start, int Count, int Days)
        {
            return SearchDomainEx(DomainId, Field, Term, Start, Count, DateTime.Now.AddDays(-Days), DateTime.Now);
        }

        public static List<GladFileChangeEntry> SearchDomainEx(Guid DomainId, string Field, string Term, int Start, int Count, DateTime From, DateTime To)
        {
            // A null UserId drops the user filter, so every user of the domain matches.
            return Find(DomainId, null, Field, Term, false, Start, Count, From, To);
        }

        public static List<GladFileChangeEntry> SearchDomainExact(Guid DomainId, string Field, string Term, int Start, int Count, int Days)
        {
            return SearchDomainExactEx(DomainId, Field, Term, Start, Count, DateTime.Now.AddDays(-Days), DateTime.Now);
        }

        public static List<GladFileChangeEntry> SearchDomainExactEx(Guid DomainId, string Field, string Term, int Start, int Count, DateTime From, DateTime To)
        {
            return Find(DomainId, null, Field, Term, true, Start, Count, From, To);
        }

        /// <summary>Null for an unknown field.</summary>
        static List<GladFileChangeEntry> Find(Guid DomainId, Guid? UserId, string Field, string Term, bool Exact, int Start, int Count, DateTime From, DateTime To)
        {
            string col = AdminDB.Column(Fields, Field);
            if (col == null)
                return null;
            // An empty or null term puts the literal true in place of the match, so @p2 is still
            // bound but not used. Exact compares the whole lower-cased value, so "Delete" matches
            // "delete" but not "deleted". The contains form also matches "deleted" and treats NULL
            // columns as empty.
            string match = string.IsNullOrEmpty(Term) ? "true" : Exact ? @"lower(""" + col + @""") = lower(@p2)"
                : @"strpos(lower(COALESCE(""" + col + @""", '')), lower(@p2)) > 0";
            // @p1 is cast to uuid so that a null user id can be tested with IS NULL. BETWEEN
            // includes both ends, and OFFSET Start LIMIT Count pages the newest-first rows.
            return AdminDB.Query(@"SELECT * FROM dbo.""xaf_FileChangeLogs"" WHERE ""DomainId"" = @p0 AND (@p1::uuid IS NULL OR ""UserId"" = @p1)
                AND " + match + @" AND ""TraceTime"" BETWEEN @p3 AND @p4 ORDER BY ""TraceTime"" DESC OFFSET @p5 LIMIT @p6",
                row =>
                {
                    // Marking the stored time as UTC makes "o" formatting end in Z and lets
                    // ToLocalTime shift it to this server's zone.
                    DateTime t = DateTime.SpecifyKind((DateTime)row["TraceTime"], DateTimeKind.Utc);
                    // A missing FileName, ResolvedFileName or Trace comes back as an empty string;
                    // the other fields may be null.
                    return new GladFileChangeEntry
                    {
                        Action = AdminDB.Text(row, "Action"),
                        FileName = AdminDB.Text(row, "FileName") ?? "",
                        ResolvedFileName = AdminDB.Text(row, "ResolvedFileName") ?? "",
                        Trace = AdminDB.Text(row, "Trace") ?? "",
                        TraceTime = t.ToString("o"),
                        TraceLocalTime = t.ToLocalTime().ToString(),
                        UserEmail = AdminDB.Text(row, "UserEmail"),
                        HostId = AdminDB.Text(row, "HostId"),
                        AbbrevName = AdminDB.Text(row, "AbbrevName"),
                        UserId = AdminDB.Text(row, "UserId")
                    };
                }, DomainId, UserId.HasValue ? (object)UserId.Value : null, Term ?? "", From.ToUniversalTime(), To.ToUniversalTime(), Start, Count);
        }
    }
}
