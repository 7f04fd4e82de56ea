namespace user
{
	using System.Data.Linq;
	using System.Data.Linq.Mapping;
	using System.ComponentModel;
	using System;

	/// <summary>
	/// Maps one row of dbo.xaf_Users, the user accounts. Used by DataClassesUserDataContext (022) and
	/// DataClassesResellerDataContext (021). Setters raise PropertyChanging/PropertyChanged only when the
	/// value differs, so LINQ to SQL change tracking sees every real edit.
	/// </summary>
	[global::System.Data.Linq.Mapping.TableAttribute(Name="dbo.xaf_Users")]
	public class xaf_User : INotifyPropertyChanging, INotifyPropertyChanged
	{
		/// <summary>
		/// One shared args object with an empty name serves every property. LINQ to SQL only needs
		/// to know the object is about to change, so it can copy its original values.
		/// </summary>
		private static PropertyChangingEventArgs emptyChangingEventArgs = new PropertyChangingEventArgs(String.Empty);
		private System.Guid _UserGuid;
		private string _FirstName;
		private string _LastName;
		private string _Email;
		private string _EmailLowerCase;
		private string _Password;
		private bool _IsActivated;
		private bool _IsAdmin;
		private bool _IsRootAdmin;
		private bool _IsSubDomain;
		private bool _IsDeleted;
		private System.DateTime _Created;
		private System.Nullable<System.DateTime> _LastVisit;
		private System.Guid _DomainId;
		private string _UserType;
		private string _AssignedServer;
		private string _Description;

		/// <summary>
		/// UserGuid is the identity key. LINQ to SQL throws if it changes on an entity the context
		/// tracks.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserGuid", DbType="UniqueIdentifier NOT NULL", IsPrimaryKey=true)]
		public System.Guid UserGuid
		{
			get
			{
				return this._UserGuid;
			}
			set
			{
				// Equal values return early, so no event fires and no UPDATE column is produced.
				if ((this._UserGuid != value))
				{
					// Changing fires before the field is written so the tracker snapshots the old
					// value. Writing first would lose the original.
					this.SendPropertyChanging();
					this._UserGuid = value;
					this.SendPropertyChanged("UserGuid");
				}
			}
		}

		/// <summary>
		/// CanBeNull=false matches NOT NULL. The NVarChar(100) length is not checked by this
		/// setter; the database enforces it.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_FirstName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string FirstName
		{
			get
			{
				return this._FirstName;
			}
			set
			{
				if ((this._FirstName != value))
				{
					this.SendPropertyChanging();
					this._FirstName = value;
					this.SendPropertyChanged("FirstName");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastName", DbType="NVarChar(100) NOT NULL", CanBeNull=false)]
		public string LastName
		{
			get
			{
				return this._LastName;
			}
			set
			{
				if ((this._LastName != value))
				{
					this.SendPropertyChanging();
					this._LastName = value;
					this.SendPropertyChanged("LastName");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Email", DbType="NVarChar(200) NOT NULL", CanBeNull=false)]
		public string Email
		{
			get
			{
				return this._Email;
			}
			set
			{
				if ((this._Email != value))
				{
					this.SendPropertyChanging();
					this._Email = value;
					this.SendPropertyChanged("Email");
				}
			}
		}

		/// <summary>
		/// Setting Email does not touch EmailLowerCase, so both must be set.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_EmailLowerCase", DbType="NVarChar(200) NOT NULL", CanBeNull=false)]
		public string EmailLowerCase
		{
			get
			{
				return this._EmailLowerCase;
			}
			set
			{
				if ((this._EmailLowerCase != value))
				{
					this.SendPropertyChanging();
					this._EmailLowerCase = value;
					this.SendPropertyChanged("EmailLowerCase");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Password", DbType="NVarChar(200) NOT NULL", CanBeNull=false)]
		public string Password
		{
			get
			{
				return this._Password;
			}
			set
			{
				if ((this._Password != value))
				{
					this.SendPropertyChanging();
					this._Password = value;
					this.SendPropertyChanged("Password");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsActivated", DbType="Bit NOT NULL")]
		public bool IsActivated
		{
			get
			{
				return this._IsActivated;
			}
			set
			{
				if ((this._IsActivated != value))
				{
					this.SendPropertyChanging();
					this._IsActivated = value;
					this.SendPropertyChanged("IsActivated");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsAdmin", DbType="Bit NOT NULL")]
		public bool IsAdmin
		{
			get
			{
				return this._IsAdmin;
			}
			set
			{
				if ((this._IsAdmin != value))
				{
					this.SendPropertyChanging();
					this._IsAdmin = value;
					this.SendPropertyChanged("IsAdmin");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsRootAdmin", DbType="Bit NOT NULL")]
		public bool IsRootAdmin
		{
			get
			{
				return this._IsRootAdmin;
			}
			set
			{
				if ((this._IsRootAdmin != value))
				{
					this.SendPropertyChanging();
					this._IsRootAdmin = value;
					this.SendPropertyChanged("IsRootAdmin");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsSubDomain", DbType="Bit NOT NULL")]
		public bool IsSubDomain
		{
			get
			{
				return this._IsSubDomain;
			}
			set
			{
				if ((this._IsSubDomain != value))
				{
					this.SendPropertyChanging();
					this._IsSubDomain = value;
					this.SendPropertyChanged("IsSubDomain");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_IsDeleted", DbType="Bit NOT NULL")]
		public bool IsDeleted
		{
			get
			{
				return this._IsDeleted;
			}
			set
			{
				if ((this._IsDeleted != value))
				{
					this.SendPropertyChanging();
					this._IsDeleted = value;
					this.SendPropertyChanged("IsDeleted");
				}
			}
		}

		/// <summary>
		/// SQL DateTime starts at year 1753. An unset Created, which is DateTime.MinValue, cannot
		/// be stored.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Created", DbType="DateTime NOT NULL")]
		public System.DateTime Created
		{
			get
			{
				return this._Created;
			}
			set
			{
				if ((this._Created != value))
				{
					this.SendPropertyChanging();
					this._Created = value;
					this.SendPropertyChanged("Created");
				}
			}
		}

		/// <summary>
		/// Nullable != is true between null and a value, so clearing or first setting LastVisit
		/// still raises both events.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_LastVisit", DbType="DateTime")]
		public System.Nullable<System.DateTime> LastVisit
		{
			get
			{
				return this._LastVisit;
			}
			set
			{
				if ((this._LastVisit != value))
				{
					this.SendPropertyChanging();
					this._LastVisit = value;
					this.SendPropertyChanged("LastVisit");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_DomainId", DbType="UniqueIdentifier NOT NULL")]
		public System.Guid DomainId
		{
			get
			{
				return this._DomainId;
			}
			set
			{
				if ((this._DomainId != value))
				{
					this.SendPropertyChanging();
					this._DomainId = value;
					this.SendPropertyChanged("DomainId");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_UserType", DbType="NVarChar(50)")]
		public string UserType
		{
			get
			{
				return this._UserType;
			}
			set
			{
				if ((this._UserType != value))
				{
					this.SendPropertyChanging();
					this._UserType = value;
					this.SendPropertyChanged("UserType");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_AssignedServer", DbType="NVarChar(200)")]
		public string AssignedServer
		{
			get
			{
				return this._AssignedServer;
			}
			set
			{
				if ((this._AssignedServer != value))
				{
					this.SendPropertyChanging();
					this._AssignedServer = value;
					this.SendPropertyChanged("AssignedServer");
				}
			}
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Storage="_Description", DbType="NVarChar(MAX)")]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				if ((this._Description != value))
				{
					this.SendPropertyChanging();
					this._Description = value;
					this.SendPropertyChanged("Description");
				}
			}
		}

		/// <summary>
		/// With no subscriber, as on an object no context tracks, the Send methods raise nothing.
		/// </summary>
		public event PropertyChangingEventHandler PropertyChanging;
		
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected virtual void SendPropertyChanging()
		{
			if ((this.PropertyChanging != null))
			{
				this.PropertyChanging(this, emptyChangingEventArgs);
			}
		}
		
		/// <summary>
		/// A fresh args object each time carries the name of the property that changed.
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
