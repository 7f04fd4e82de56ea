using System;
using System.Collections.Generic;
using System.Data;

namespace user
{
    /// <summary>
    /// Parameterised queries (@p0, @p1 …) on the "user" database for the tenant-admin logs and
    /// tables (audit trail, devices, file change log; 001_user/admin.sql), through user.DB.
    /// </summary>
    internal static class AdminDB
    {
        public static int Execute(string sql, params object[] values)
        {
            return DB.Execute(sql, values);
        }

        public static List<T> Query<T>(string sql, Func<DataRow, T> map, params object[] values)
        {
            return DB.Map(DB.Query(sql, values), map);
        }

        /// <summary>The column a search field names, from the given map (case-insensitive); null when unknown.</summary>
        public static string Column(Dictionary<string, string> Map, string Field)
        {
            string col;
            return Field != null && Map.TryGetValue(Field, out col) ? col : null;
        }

        public static string Text(DataRow row, string name)
        {
            return row[name] == DBNull.Value ? null : row[name].ToString();
        }
    }
}
