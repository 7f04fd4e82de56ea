/*
 * Maps one row of the dbo.xaf_ResellerSale table to an object whose columns LINQ to SQL reads and
 * writes through the private backing fields named in each Column attribute. Every property setter
 * follows the same order. It compares the new value with the stored one, and only when they differ
 * does it raise PropertyChanging, store the value, then raise PropertyChanged with the property's
 * name. The two protected Send methods are the only place these events fire, so any subscriber
 * sees each real change once, and is told before the field is overwritten.
 */
namespace WelreTor
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// The Table attribute binds the class to that table; with attribute mapping, only members
	/// carrying a Column attribute take part in queries and updates.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.xaf_ResellerSale")]
	public class xaf_ResellerSale : INotifyPropertyChanging, INotifyPropertyChanged
	{
		
		/// <summary>
		/// One shared instance with an empty property name serves every PropertyChanging raise, so
		/// no allocation happens per set, but listeners cannot tell from it which property is about
		/// to change.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
		/// <summary>
		/// Each Column attribute points at its backing field through Storage, so rows loaded from
		/// the database are written straight into these fields and raise no change events.
		/// </summary>
		private System.Guid _SaleId;
		
		private System.Nullable<System.Guid> _SellById;
		
		private string _ContractName;
		
		private int _UserPlan;
		
		private int _StoragePlan;
		
		private string _ProductType;
		
		private string _RecurringPeriod;
		
		private System.DateTime _NextPayDay;
		
		private bool _IsActive;
		
		private System.DateTime _CreateDate;
		
		private string _Memo;
		
		private string _Price;
		
		private bool _IsSellToEndUser;
		
		private System.Guid _SellToId;
		
		private System.Nullable<System.DateTime> _ExpireDate;
		
		private System.Nullable<bool> _IsSuspended;
		
		private System.Nullable<bool> _IsTerminated;
		
		private System.Nullable<int> _SaleType;
    
		/// <summary>
		/// Leaves every field at its type's default, so NextPayDay and CreateDate start at
		/// DateTime.MinValue, which is earlier than any value a SQL DateTime column accepts; set
		/// both before inserting.
		/// </summary>
		public xaf_ResellerSale()
		{
		}
		
		/// <summary>
		/// SaleId is the primary key, which LINQ to SQL uses to track entity identity and to find
		/// the row on update or delete.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SaleId", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid SaleId
		{
			get
			{
				return this._SaleId;
			}
			set
			{
				// Equal values return early with no events, so assigning the current value never
				// marks the entity as changed.
				if ((this._SaleId != value))
				{
					// PropertyChanging goes out before the assignment so a change tracker can
					// still capture the old value; reversing these two steps would hand it the new
					// one.
					this.SendPropertyChanging();
					this._SaleId = value;
					this.SendPropertyChanged("SaleId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SellById", DbType="UniqueIdentifier")]
		public System.Nullable<System.Guid> SellById
		{
			get
			{
				return this._SellById;
			}
			set
			{
				// Lifted comparison on Nullable<Guid>: null against null counts as equal, while
				// null against any Guid counts as different, so both clearing the value and
				// setting it for the first time raise events.
				if ((this._SellById != value))
				{
					this.SendPropertyChanging();
					this._SellById = value;
					this.SendPropertyChanged("SellById");
				}
			}
		}
		
		/// <summary>
		/// CanBeNull=false marks the column as required even though the C# type accepts null; the
		/// setter stores whatever it is given.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ContractName", DbType="NVarChar(200) NOT NULL", CanBeNull=false)]
		public string ContractName
		{
			get
			{
				return this._ContractName;
			}
			set
			{
				if ((this._ContractName != value))
				{
					this.SendPropertyChanging();
					this._ContractName = value;
					this.SendPropertyChanged("ContractName");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserPlan", DbType="Int NOT NULL")]
		public int UserPlan
		{
			get
			{
				return this._UserPlan;
			}
			set
			{
				if ((this._UserPlan != value))
				{
					this.SendPropertyChanging();
					this._UserPlan = value;
					this.SendPropertyChanged("UserPlan");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_StoragePlan", DbType="Int NOT NULL")]
		public int StoragePlan
		{
			get
			{
				return this._StoragePlan;
			}
			set
			{
				if ((this._StoragePlan != value))
				{
					this.SendPropertyChanging();
					this._StoragePlan = value;
					this.SendPropertyChanged("StoragePlan");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ProductType", DbType="NVarChar(20) NOT NULL", CanBeNull=false)]
		public string ProductType
		{
			get
			{
				return this._ProductType;
			}
			set
			{
				if ((this._ProductType != value))
				{
					this.SendPropertyChanging();
					this._ProductType = value;
					this.SendPropertyChanged("ProductType");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_RecurringPeriod", DbType="NVarChar(10) NOT NULL", CanBeNull=false)]
		public string RecurringPeriod
		{
			get
			{
				return this._RecurringPeriod;
			}
			set
			{
				if ((this._RecurringPeriod != value))
				{
					this.SendPropertyChanging();
					this._RecurringPeriod = value;
					this.SendPropertyChanged("RecurringPeriod");
				}
			}
		}
		
		/// <summary>
		/// DateTime != compares ticks only, so two values that differ only in Kind count as equal
		/// and raise no events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_NextPayDay", DbType="DateTime NOT NULL")]
		public System.DateTime NextPayDay
		{
			get
			{
				return this._NextPayDay;
			}
			set
			{
				if ((this._NextPayDay != value))
				{
					this.SendPropertyChanging();
					this._NextPayDay = value;
					this.SendPropertyChanged("NextPayDay");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsActive", DbType="Bit NOT NULL")]
		public bool IsActive
		{
			get
			{
				return this._IsActive;
			}
			set
			{
				if ((this._IsActive != value))
				{
					this.SendPropertyChanging();
					this._IsActive = value;
					this.SendPropertyChanged("IsActive");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_CreateDate", DbType="DateTime NOT NULL")]
		public System.DateTime CreateDate
		{
			get
			{
				return this._CreateDate;
			}
			set
			{
				if ((this._CreateDate != value))
				{
					this.SendPropertyChanging();
					this._CreateDate = value;
					this.SendPropertyChanged("CreateDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Memo", DbType="NVarChar(500)")]
		public string Memo
		{
			get
			{
				return this._Memo;
			}
			set
			{
				if ((this._Memo != value))
				{
					this.SendPropertyChanging();
					this._Memo = value;
					this.SendPropertyChanged("Memo");
				}
			}
		}
		
		/// <summary>
		/// Price is stored as text in an NVarChar(100) column, not as a number; this class neither
		/// parses nor validates it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Price", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				if ((this._Price != value))
				{
					this.SendPropertyChanging();
					this._Price = value;
					this.SendPropertyChanged("Price");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsSellToEndUser", DbType="Bit NOT NULL")]
		public bool IsSellToEndUser
		{
			get
			{
				return this._IsSellToEndUser;
			}
			set
			{
				if ((this._IsSellToEndUser != value))
				{
					this.SendPropertyChanging();
					this._IsSellToEndUser = value;
					this.SendPropertyChanged("IsSellToEndUser");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SellToId", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid SellToId
		{
			get
			{
				return this._SellToId;
			}
			set
			{
				if ((this._SellToId != value))
				{
					this.SendPropertyChanging();
					this._SellToId = value;
					this.SendPropertyChanged("SellToId");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_ExpireDate", DbType="DateTime")]
		public System.Nullable<System.DateTime> ExpireDate
		{
			get
			{
				return this._ExpireDate;
			}
			set
			{
				if ((this._ExpireDate != value))
				{
					this.SendPropertyChanging();
					this._ExpireDate = value;
					this.SendPropertyChanged("ExpireDate");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsSuspended", DbType="Bit")]
		public System.Nullable<bool> IsSuspended
		{
			get
			{
				return this._IsSuspended;
			}
			set
			{
				if ((this._IsSuspended != value))
				{
					this.SendPropertyChanging();
					this._IsSuspended = value;
					this.SendPropertyChanged("IsSuspended");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsTerminated", DbType="Bit")]
		public System.Nullable<bool> IsTerminated
		{
			get
			{
				return this._IsTerminated;
			}
			set
			{
				if ((this._IsTerminated != value))
				{
					this.SendPropertyChanging();
					this._IsTerminated = value;
					this.SendPropertyChanged("IsTerminated");
				}
			}
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_SaleType", DbType="Int")]
		public System.Nullable<int> SaleType
		{
			get
			{
				return this._SaleType;
			}
			set
			{
				if ((this._SaleType != value))
				{
					this.SendPropertyChanging();
					this._SaleType = value;
					this.SendPropertyChanged("SaleType");
				}
			}
		}

		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Virtual, so a subclass can extend or suppress change notification for every property at
		/// once, because all setters go through this method.
		/// </summary>
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				// Handlers run synchronously before the setter stores the new value, so an
				// exception thrown here leaves the field unchanged.
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				// Each raise gets a new args object carrying the name passed by the setter, a
				// string literal matching the property name, so renaming a property means editing
				// that string as well.
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
#pragma warning restore 1591
