/*
 * Holds the connection settings for one database type and keeps most of them in a builder object
 * picked by type name at run time, with DbConfigBuilderBase used when no type-specific builder
 * class exists. Builder-backed setters forward to the current builder and raise PropertyChanged.
 * Setting DbType or switching UseODBC replaces the builder and drops the values it held, so those
 * two must be set before the other settings. DbType carries DataMember order 0, so it is set ahead
 * of the builder-backed members on deserialization.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DbAccess.Structures
{
	[DataContract]
	public class DbConfig : INotifyPropertyChanged, ICloneable
	{
		/// <summary>
		/// Leaves the builder null, so DbType must be assigned before any builder-backed property
		/// is read or written.
		/// </summary>
		public DbConfig()
		{
		}

		public DbConfig(string dbType, IDbTemplate dbTemplate = null)
		{
			InitWithType(dbType);
			DbTemplate = dbTemplate;
		}

		private string _dbType;
		private DbConfigBuilderBase _builder;

		/// <summary>
		/// DB Configuration which is constructed based on the specific DB Configurator
		/// </summary>
		/// <param name="dbType">Specify here a valid db name (mostly lower case based on the folder name in DbSpecific folder)</param>
		private void InitWithType(string dbType)
		{
			// Unknown names are rejected here, before any reflection is tried.
			if (!ConnectionManager.DbTypeNames.Contains(dbType))
				throw new Exceptions.DbTypeNotAvaliable(dbType);
			_dbType = dbType;

			// For dbType "X" the class looked up is "DbAccess.DbSpecific.X.DbConfigBuilder" in
			// this assembly; if it is absent, the base builder is used instead of failing.
			var builderClassName = "DbAccess.DbSpecific." + dbType + ".DbConfigBuilder";
			Type builderType = Assembly.GetExecutingAssembly().GetType(builderClassName);
			try
			{
				// The created instance must derive from DbConfigBuilderBase, otherwise the cast
				// throws and the general catch below wraps it.
				_builder = (builderType == null) ? new DbConfigBuilderBase() : (DbConfigBuilderBase)Activator.CreateInstance(builderType);
			}
			catch (MissingMethodException)
			{
				throw new Exception($"Missing public constructor DbConfigBuilder() for class {builderType.FullName}");
			}
			catch (Exception ex)
			{
				throw new Exception($"Unexpected exception when creating a new instance of the class {builderType.FullName}", ex);
			}
		}

		#region INotifyPropertyChanged
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
		
		[DataMember(Order = 0)]
		public string DbType
		{
			get
			{
				return _dbType;
			}
			set
			{
				// Builds a fresh builder, so hostname, credentials and other builder-held values
				// set earlier are lost.
				InitWithType(value); //Change the Builder with given DbType!
			}
		}

		[DataMember(Order = 1)]
		public string Hostname
		{
			get
			{
				return _builder.Hostname;
			}
			set
			{
				if (_builder.Hostname != value)
				{
					_builder.Hostname = value;
					OnPropertyChanged("Hostname");
				}
			}
		}

		[DataMember(Order = 1)]
		public string Username
		{
			get
			{
				return _builder.Username;
			}
			set
			{
				if (_builder.Username != value)
				{
					_builder.Username = value;
					OnPropertyChanged("Username");
				}
			}
		}

		[DataMember(Order = 1)]
		public string Password
		{
			get
			{
				return _builder.Password;
			}
			set
			{
				if (_builder.Password != value)
				{
					_builder.Password = value;
					OnPropertyChanged("Password");
				}
			}
		}

		[DataMember(Order = 1)]
		public string DbName
		{
			get
			{
				return _builder.DbName;
			}
			set
			{
				if (_builder.DbName != value)
				{
					_builder.DbName = value;
					OnPropertyChanged("DbName");
				}
			}
		}

		[DataMember(Order = 1)]
		public int? Port
		{
			get
			{
				return _builder.Port;
			}
			set
			{
				// Unlike the string properties, this raises PropertyChanged on every set, even
				// when the value is unchanged.
				_builder.Port = value;
				OnPropertyChanged("Port");
			}
		}

		[DataMember(Order = 1)]
		public int ConnectionTimeout
		{
			get
			{
				return _builder.ConnectionTimeout;
			}
			set
			{
				_builder.ConnectionTimeout = value;
				OnPropertyChanged("ConnectionTimeout");
			}
		}

		public string DSN
		{
			get
			{
				return _builder.DSN;
			}
			set
			{
				if (_builder.DSN != value)
				{
					_builder.DSN = value;
					OnPropertyChanged("DSN");
				}
			}
		}

		public string SID
		{
			get
			{
				return _builder.SID;
			}
			set
			{
				if (_builder.SID != value)
				{
					_builder.SID = value;
					OnPropertyChanged("SID");
				}
			}
		}

		public string ServiceName
		{
			get
			{
				return _builder.ServiceName;
			}
			set
			{
				if (_builder.ServiceName != value)
				{
					_builder.ServiceName = value;
					OnPropertyChanged("ServiceName");
				}
			}
		}

		/// <summary>
		/// Stored on the config itself rather than in the builder, so it survives DbType and
		/// UseODBC changes.
		/// </summary>
		private string _userParameters;
		public string UserParameters
		{
			get
			{
				return _userParameters;
			}
			set
			{
				if (_userParameters != value)
				{
					_userParameters = value;
					OnPropertyChanged("UserParameters");
				}
			}
		}

		public string ConnectionString
		{
			get
			{
				return _builder.ConnectionString;
			}
			set
			{
				_builder.ConnectionString = value;
				OnPropertyChanged("ConnectionString");
			}
		}

		private bool _useODBC;
		public bool UseODBC
		{
			// A non-empty DSN makes this true even when the flag was never set.
			get => (!string.IsNullOrEmpty(DSN)) || _useODBC;
			set
			{
				if (_useODBC != value)
				{
					_useODBC = value;
					// The ODBC objects read the ODBC keys (Driver, Server, UID, PWD, DATABASE), which the
					// GenericODBC builder keeps; like DbType, this replaces the builder, so set it first.
					if (value) _builder = new DbSpecific.GenericODBC.DbConfigBuilder(); else InitWithType(_dbType);
					OnPropertyChanged("UseODBC");
				}
			}
		}

		/// <summary>
		/// Not a DataMember and not copied by Clone, so serialized or cloned configs come back
		/// without a template.
		/// </summary>
		internal IDbTemplate DbTemplate { get; set; }

		public object Clone()
		{
			// UseODBC is assigned first so that the values that follow land in the final builder;
			// ConnectionString and DbTemplate are not copied.
			return new DbConfig(DbType)
			{
				UseODBC = _useODBC,
				Hostname = Hostname,
				DbName = DbName,
				Username = Username,
				Password = Password,
				Port = Port,
				UserParameters = UserParameters,
				DSN = DSN,
				SID = SID,
				ConnectionTimeout = ConnectionTimeout,
				ServiceName = ServiceName
			};
		}
	}
}
