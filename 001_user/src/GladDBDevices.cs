/*
 * Reads and changes rows of the xaf_Devices table through AdminDB. FromRow turns each row into a
 * GladDBDeviceNode, and every listing, search and lookup here passes it to AdminDB.Query. Search
 * and SearchCluster share Find, which resolves the field through Fields and runs one
 * case-insensitive, paged substring query. The admin's allow or deny writes the Status column.
 * GladDeviceManager finds recently reporting server agents and deletes devices.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace user
{
    /// <summary>A client device of a user (table xaf_Devices); LastLogin/LastReport as local time text.</summary>
    public class GladDBDeviceNode
    {
        public string InstanceId { get; set; }
        public string UserEmail { get; set; }
        public string DeviceType { get; set; }
        public string HostName { get; set; }
        public string OsVer { get; set; }
        public string ClientVer { get; set; }
        public string Status { get; set; }
        public string LastLogin { get; set; }
        public string LastReport { get; set; }
        public bool LiveDevice { get; set; }
        public string UserId { get; set; }
        public string DomainId { get; set; }
    }

    /// <summary>The devices table: listing, search and the admin's allow (accepted) / deny (rejected).</summary>
    public static class GladDBDevices
    {
        /// <summary>
        /// Maps the field names callers may search on to column names. Its comparer ignores case,
        /// so "hostname" selects the HostName column. Find returns null for a name it cannot
        /// resolve.
        /// </summary>
        static readonly Dictionary<string, string> Fields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "UserEmail", "UserEmail" }, { "DeviceType", "DeviceType" }, { "HostName", "HostName" }, { "OsVer", "OsVer" },
            { "ClientVer", "ClientVer" }, { "Status", "Status" }, { "SyncStatus", "SyncStatus" }
        };

        const string Select = @"SELECT * FROM dbo.""xaf_Devices"" ";

        /// <summary>
        /// LiveDevice is not read from the row and stays false. Every other property is read as
        /// text through AdminDB.Text.
        /// </summary>
        internal static GladDBDeviceNode FromRow(DataRow row)
        {
            return new GladDBDeviceNode
            {
                InstanceId = AdminDB.Text(row, "InstanceId"),
                UserEmail = AdminDB.Text(row, "UserEmail"),
                DeviceType = AdminDB.Text(row, "DeviceType"),
                HostName = AdminDB.Text(row, "HostName"),
                OsVer = AdminDB.Text(row, "OsVer"),
                ClientVer = AdminDB.Text(row, "ClientVer"),
                Status = AdminDB.Text(row, "Status"),
                LastLogin = AdminDB.Text(row, "LastLogin"),
                LastReport = AdminDB.Text(row, "LastReport"),
                UserId = AdminDB.Text(row, "UserId"),
                DomainId = AdminDB.Text(row, "DomainId")
            };
        }

        public static List<GladDBDeviceNode> GetClusterDevices()
        {
            return AdminDB.Query(Select + @"ORDER BY ""UserEmail"", ""HostName""", FromRow);
        }

        public static List<GladDBDeviceNode> GetTenantDevices(Guid DomainId)
        {
            return AdminDB.Query(Select + @"WHERE ""DomainId"" = @p0 ORDER BY ""UserEmail"", ""HostName""", FromRow, DomainId);
        }

        /// <summary>The domain's devices whose field contains the term ("%" or empty: all); null for an unknown field.</summary>
        public static List<GladDBDeviceNode> Search(Guid DomainId, string Field, string Term, int Start, int Count)
        {
            // The domain filter uses @p3, the fourth value Find binds after the term, Start and
            // Count.
            return Find(@"""DomainId"" = @p3 AND ", Field, Term, Start, Count, DomainId);
        }

        public static List<GladDBDeviceNode> SearchCluster(string Field, string Term, int Start, int Count)
        {
            // With an empty prefix only the field match remains, so rows of every domain qualify.
            // The null DomainId still fills @p3, which this query does not reference.
            return Find("", Field, Term, Start, Count, null);
        }

        static List<GladDBDeviceNode> Find(string where, string Field, string Term, int Start, int Count, object DomainId)
        {
            string col = AdminDB.Column(Fields, Field);
            if (col == null)
                return null;
            // A null or "%" term becomes empty. In PostgreSQL, strpos with an empty string returns
            // 1, so every row matches. Other terms are trimmed and both sides are lower-cased, so
            // " Win " finds "windows 10". NULL columns compare as empty text.
            string term = Term == null || Term.Trim() == "%" ? "" : Term.Trim();
            // Start and Count page the sorted rows: Start 20 with Count 10 returns the 21st to
            // 30th device.
            return AdminDB.Query(Select + "WHERE " + where + @"strpos(lower(COALESCE(""" + col + @"""::text, '')), lower(@p0)) > 0
                ORDER BY ""UserEmail"", ""HostName"" OFFSET @p1 LIMIT @p2", FromRow, term, Start, Count, DomainId);
        }

        /// <summary>Null when no device has that id.</summary>
        public static GladDBDeviceNode GetDevice(string InstanceId)
        {
            List<GladDBDeviceNode> l = AdminDB.Query(Select + @"WHERE ""InstanceId"" = @p0", FromRow, InstanceId);
            // When several rows share the id, only the first is returned.
            return l.Count == 0 ? null : l[0];
        }

        public static bool UpdateDeviceEntryStatus(string InstanceId, string Status)
        {
            // True when at least one row changed; an unknown id gives false.
            return AdminDB.Execute(@"UPDATE dbo.""xaf_Devices"" SET ""Status"" = @p1 WHERE ""InstanceId"" = @p0", InstanceId, Status) > 0;
        }
    }

    public class GladDevice
    {
        public string InstanceId;
    }

    public static class GladDeviceManager
    {
        /// <summary>The server agents of the admin's domain that reported in the last ten minutes.</summary>
        public static List<GladDevice> GetServerAgentList(string AdminId)
        {
            // The join on DomainId counts any device of the admin's domain, not only the admin's
            // own. The cutoff is this server's local time minus ten minutes, compared with
            // LastReport. A malformed AdminId makes new Guid throw.
            return AdminDB.Query(@"SELECT d.""InstanceId"" FROM dbo.""xaf_Devices"" d JOIN dbo.""xaf_Users"" u ON u.""DomainId"" = d.""DomainId""
                WHERE u.""UserGuid"" = @p0 AND d.""DeviceType"" = 'ServerAgent' AND d.""LastReport"" > @p1",
                row => new GladDevice { InstanceId = AdminDB.Text(row, "InstanceId") }, new Guid(AdminId), DateTime.Now.AddMinutes(-10));
        }

        public static bool DeleteDevice(string InstanceId)
        {
            return AdminDB.Execute(@"DELETE FROM dbo.""xaf_Devices"" WHERE ""InstanceId"" = @p0", InstanceId) > 0;
        }
    }
}
