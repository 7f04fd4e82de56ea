/*
 * Maps one row of the dbo.xaf_ResellerSale table to an object for LINQ to SQL, with one property
 * per column. Every property setter follows the same path: it ignores an assignment equal to the
 * current value, otherwise raises PropertyChanging, stores the value in its backing field and then
 * raises PropertyChanged with the property's name. These two events let a change-tracking
 * DataContext learn that an entity it loaded was modified, so the order of the three steps must be
 * kept when a property is added or edited. Nullable non-string columns use Nullable types, and NOT
 * NULL string columns carry CanBeNull=false.
 */
namespace reseller
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.Data;
	using System.Linq.Expressions;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// The Table attribute binds the class to the dbo.xaf_ResellerSale table; each Column attribute
	/// below names its backing field through Storage, so LINQ to SQL reads and writes the field
	/// directly without running the setter.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.xaf_ResellerSale")]
	public class xaf_ResellerSale : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared, empty-named instance is passed on every PropertyChanging event, so no object
		/// is allocated per change and handlers cannot tell from it which property is changing.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		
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
		/// Leaves every field at its default: Guid.Empty for the non-nullable identifiers, null for
		/// strings and nullable columns, false and zero for the rest.
		/// </summary>
		public xaf_ResellerSale()
		{
		}
		
		/// <summary>
		/// SaleId is the primary key, which LINQ to SQL uses to identify the row when it updates or
		/// deletes it.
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
				// Assigning the current value returns without raising either event, so the entity
				// is not reported as modified.
				if ((this._SaleId != value))
				{
					// PropertyChanging is raised before the field is written so a listener still
					// sees the old value.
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
				// The lifted comparison treats two nulls as equal and null versus any Guid as
				// different, so changing between null and a value raises both events.
				if ((this._SellById != value))
				{
					this.SendPropertyChanging();
					this._SellById = value;
					this.SendPropertyChanged("SellById");
				}
			}
		}

		/// <summary>
		/// CanBeNull=false together with NOT NULL marks the column as required in the mapping.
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
				// String inequality here compares contents, not references, so an equal string
				// from another instance raises no events.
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
		/// Price is held as text of up to 100 characters rather than as a numeric type.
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
		
		/// <summary>
		/// Unlike SellById, SellToId is a non-nullable Guid and stays Guid.Empty until assigned.
		/// </summary>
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
		
		/// <summary>
		/// A null ExpireDate is stored as a database NULL.
		/// </summary>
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
		
		/// <summary>
		/// The nullable flag has three states, null, true and false, each compared separately by
		/// the setter.
		/// </summary>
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
		
		/// <summary>
		/// Raised by every property setter before and after a change.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void SendPropertyChanging()
		{
			// With no subscribers the event field is null, so the check avoids a
			// NullReferenceException.
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// Unlike SendPropertyChanging, this creates fresh event arguments carrying the property
		/// name given by the setter, such as "SaleId".
		/// </summary>
		protected virtual void SendPropertyChanged(String propertyName)
		{
			if ((this.PropertyChanged != null))
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
