namespace user
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;

	/// <summary>
	/// LINQ to SQL context of the user database, as 022's User.cs uses it: the user accounts only.
	/// </summary>
	[global::System.Data.Linq.Mapping.DatabaseAttribute(Name="user")]
	public partial class DataClassesUserDataContext : System.Data.Linq.DataContext
	{
		private static System.Data.Linq.Mapping.MappingSource mappingSource = new AttributeMappingSource();

		public DataClassesUserDataContext(string connection) :
				base(connection, mappingSource)
		{
		}

		public System.Data.Linq.Table<xaf_User> xaf_Users
		{
			get
			{
				return this.GetTable<xaf_User>();
			}
		}
	}
}
