using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using Npgsql;

namespace user
{
    /// <summary>
    /// Parameterised queries (@p0, @p1 …) on the "user" database for the tenant-admin logs and
    /// tables (audit trail, devices, file change log; 001_user/admin.sql), as user.DB does.
    /// </summary>
    internal static class AdminDB
    {
        static NpgsqlCommand Command(NpgsqlConnection conn, string sql, object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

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
                return cmd.ExecuteNonQuery();
        }

        public static List<T> Query<T>(string sql, Func<DataRow, T> map, params object[] values)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand cmd = Command(conn, sql, values))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(cmd))
            {
                DataTable dt = new DataTable();
                adapter.Fill(dt);
                return dt.Rows.Cast<DataRow>().Select(map).ToList();
            }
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
