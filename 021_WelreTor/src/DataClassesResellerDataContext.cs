/*
 * Sets up a LINQ to SQL data context for the database named "user" and exposes five tables of xaf_
 * entity types. The constructors differ only in where the connection comes from: the configuration
 * file, a connection string, or an open IDbConnection. The constructors without a mapping
 * parameter share one static attribute-based mapping source.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using user;


namespace WelreTor
{
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="user")]
	public partial class DataClassesResellerDataContext : System.Data.Linq.DataContext
	{
		
		/// <summary>
		/// Built once from the mapping attributes on the entity classes and passed by each
		/// constructor that takes no mapping argument.
		/// </summary>
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
		#region Extensibility Method Definitions
		#endregion
		
		/// <summary>
		/// A "userConnectionString" entry must exist in the configuration, because the indexer
		/// returns null for a missing name and reading ConnectionString from null throws.
		/// </summary>
		public DataClassesResellerDataContext() : 
				base(global::System.Configuration.ConfigurationManager.ConnectionStrings["userConnectionString"].ConnectionString, mappingSource)
		{
		}
		
		public DataClassesResellerDataContext(string connection) : 
				base(connection, mappingSource)
		{
		}
		
		public DataClassesResellerDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
		}
		
		public DataClassesResellerDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		public DataClassesResellerDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
		}
		
		/// <summary>
		/// Each read calls GetTable. Queries built on the returned table run against this context's
		/// connection and change tracking.
		/// </summary>
		public System.Data.Linq.Table<xaf_User> xaf_Users
		{
			get
			{
				return this.GetTable<xaf_User>();
			}
		}
		
		public System.Data.Linq.Table<xaf_NamedValue> xaf_NamedValues
		{
			get
			{
				return this.GetTable<xaf_NamedValue>();
			}
		}
		
		public System.Data.Linq.Table<xaf_Quota> xaf_Quotas
		{
			get
			{
				return this.GetTable<xaf_Quota>();
			}
		}
		
		public System.Data.Linq.Table<xaf_Reseller> xaf_Resellers
		{
			get
			{
				return this.GetTable<xaf_Reseller>();
			}
		}
		
		public System.Data.Linq.Table<xaf_ResellerSale> xaf_ResellerSales
		{
			get
			{
				return this.GetTable<xaf_ResellerSale>();
			}
		}
	}
}
#pragma warning restore 1591
