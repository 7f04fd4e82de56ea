// Stands in for SQL Server: LINQ to SQL asks DbProviderFactories for "System.Data.SqlServerCe.3.5" when a
// connection string's Initial Catalog ends in .sdf; this factory answers with a connection to PostgreSQL.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlCeConnection();
        }
    }
}
