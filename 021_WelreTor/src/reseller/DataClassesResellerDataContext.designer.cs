namespace reseller {
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	
	
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="user")]
	public partial class DataClassesResellerDataContext : System.Data.Linq.DataContext
	{
		
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();
		
    #region Extensibility Method Definitions
    partial void OnCreated();
    #endregion
		
		public DataClassesResellerDataContext() : 
				base(global::System.Configuration.ConfigurationManager.ConnectionStrings["userConnectionString1"].ConnectionString, mappingSource)
		{
			OnCreated();
		}
		
		public DataClassesResellerDataContext(string connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DataClassesResellerDataContext(System.Data.IDbConnection connection) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DataClassesResellerDataContext(string connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
		public DataClassesResellerDataContext(System.Data.IDbConnection connection, System.Data.Linq.Mapping.MappingSource mappingSource) : 
				base(connection, mappingSource)
		{
			OnCreated();
		}
		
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
