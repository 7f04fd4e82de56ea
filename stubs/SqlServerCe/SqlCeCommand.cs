// Stands in for SQL Server: a command that turns the T-SQL LINQ to SQL writes into PostgreSQL SQL and runs
// it through Npgsql. Rewrites: [name] to "name" (outside string literals) and a leading SELECT TOP (n) to
// a trailing LIMIT n. Other T-SQL passes unchanged.
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.SqlServerCe
{
    public class SqlCeCommand : DbCommand
    {
        private static readonly Regex BracketedName = new Regex(@"'(?:[^']|'')*'|\[([^\]]*)\]");

        private static readonly Regex LeadingTop = new Regex(@"^SELECT TOP \((\d+)\) (.*)$", RegexOptions.Singleline);

        private readonly NpgsqlCommand inner = new NpgsqlCommand();

        private SqlCeConnection connection;

        private SqlCeTransaction transaction;

        public override string CommandText
        {
            get { return inner.CommandText; }
            // Reading CommandText gives back the rewritten PostgreSQL text, not the T-SQL that was
            // set, unlike the SQL Server Compact class, which returns the text as given.
            set { inner.CommandText = value == null ? null : ToPostgreSql(value); }
        }

        private static string ToPostgreSql(string sql)
        {
            sql = BracketedName.Replace(sql, m => m.Groups[1].Success ? "\"" + m.Groups[1].Value + "\"" : m.Value);
            // For example SELECT TOP (5) [Name] FROM [T] becomes SELECT "Name" FROM "T" LIMIT 5; a
            // TOP that is not at the very start stays as it is.
            return LeadingTop.Replace(sql, "SELECT $2 LIMIT $1");
        }

        public override int CommandTimeout
        {
            get { return inner.CommandTimeout; }
            set { inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return inner.CommandType; }
            set { inner.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get { return inner.UpdatedRowSource; }
            set { inner.UpdatedRowSource = value; }
        }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set
            {
                connection = (SqlCeConnection)value;
                inner.Connection = connection?.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set
            {
                transaction = (SqlCeTransaction)value;
                inner.Transaction = transaction?.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection => inner.Parameters;

        protected override DbParameter CreateDbParameter() => inner.CreateParameter();

        public override void Cancel() => inner.Cancel();

        public override void Prepare() => inner.Prepare();

        public override int ExecuteNonQuery() => inner.ExecuteNonQuery();

        public override object ExecuteScalar() => inner.ExecuteScalar();

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlCeDataReader(inner.ExecuteReader(behavior));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
