// Stands in for SQL Server: a connection that hands on to PostgreSQL through Npgsql. The keys whose value
// ends in .sdf (they only make LINQ to SQL pick this provider) are stripped before the rest reaches Npgsql.
using System.Data.Common;
using System.Linq;
using Npgsql;

namespace System.Data.SqlServerCe
{
    public class SqlCeConnection : DbConnection
    {
        private string connectionString;

        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = value };
                foreach (string key in builder.Keys.Cast<string>().ToList())
                {
                    if (Convert.ToString(builder[key]).EndsWith(".sdf", StringComparison.OrdinalIgnoreCase))
                        builder.Remove(key);
                }
                Inner.ConnectionString = builder.ConnectionString;
            }
        }

        public override string Database => Inner.Database;

        public override string DataSource => Inner.DataSource;

        // LINQ to SQL writes SQL Server 2008 T-SQL for this version.
        public override string ServerVersion => "10.50";

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);

        public override void Open() => Inner.Open();

        public override void Close() => Inner.Close();

        protected override DbCommand CreateDbCommand() => new SqlCeCommand { Connection = this };

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlCeTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>An Npgsql transaction that answers with the connection LINQ to SQL opened it on.</summary>
    public class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection connection;

        internal readonly NpgsqlTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection => connection;

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        public override void Commit() => Inner.Commit();

        public override void Rollback() => Inner.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
