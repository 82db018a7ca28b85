using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using DbAccess.Interaction;
using DbAccess.Structures;

namespace DbAccess.DbSpecific.SQLServer
{
	/// <summary>
	/// This class is provided to use DbAccess with SQL-Server.
	/// </summary>
	public class Database : DatabaseBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Database"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		public Database(string connectionString)
			: base(new DbConfig("SQLServer") { ConnectionString = connectionString }, '[', ']')
		{
			var builder = new SqlConnectionStringBuilder(connectionString);
			DbConfig.Hostname = builder.DataSource;
			DbConfig.Username = builder.UserID;
			DbConfig.Password = builder.Password;
			DbConfig.DbName = builder.InitialCatalog;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Database"/> class.
		/// </summary>
		/// <param name="dbConfig">The database configuration.</param>
		public Database(DbConfig dbConfig)
			: base(dbConfig, '[', ']') { }

		/// <summary>
		/// Gets the name of the database engine. (Static property)
		/// </summary>
		/// <value>The name of the database engine.</value>
		public static string DisplayName { get { return "SQL-Server"; } }

		/// <summary>
		/// Gets the SQL code for a value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>SQ referenced string of value.</returns>
		public override string GetSqlString(string value)
		{
			string sql = value.Replace("'", "''");
			return "'" + sql + "'";
		}

		/// <summary>
		/// Gets the database connection.
		/// </summary>
		/// <returns>The database connection as <see cref="SqlConnection"/>.</returns>
		public override IDbConnection GetDbConnection()
		{
			if (DbConfig.UseODBC)
				return base.GetDbConnection();
			return new SqlConnection();
		}

		/// <summary>
		/// Gets the database command.
		/// </summary>
		/// <returns>The database command as <see cref="SqlCommand"/>.</returns>
		public override IDbCommand GetDbCommand()
		{
			if (DbConfig.UseODBC)
				return base.GetDbCommand();
			return new SqlCommand();
		}

		/// <summary>
		/// Gets the database adapter.
		/// </summary>
		/// <returns>The database adapter as <see cref="SqlDataAdapter"/>.</returns>
		public override IDbDataAdapter GetDbAdapter()
		{
			if (DbConfig.UseODBC)
				return base.GetDbAdapter();
			return new SqlDataAdapter();
		}
		/// <summary>
		/// Inserts a collection of values into a table.
		/// </summary>
		/// <param name="database">Name of the database.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="valuesCollection">The values collection.</param>
		/// <param name="info">Information about columns if available, otherwise null</param>
		public override void InsertInto(string database, string tableName, IEnumerable<DbColumnValues> valuesCollection, Dictionary<string, DbColumnInfo> info = null)
		{
			if (((DbConnection)Connection).ServerVersion != null)
			{
				int inserted = 0;
				try
				{
					if (valuesCollection != null && !valuesCollection.Any())
						return;

					List<string> statement = new List<string>();

					foreach (var item in valuesCollection)
					{
						string newSqlStatement = " INTO " + Enquote(database, tableName) + " ( " + GetSqlColumnString(item.Columns) +
						                         ") VALUES(" + GetSqlValueString(item, 0, info) + ") ";

						statement.Add(newSqlStatement);

						string sql = "INSERT " + String.Join(" ", statement);
						ExecuteNonQuery(sql);
						inserted++;

						statement.Clear();
						_command.Parameters.Clear();
					}

					if (statement.Count > 0)
					{
						string sql = "INSERT " + String.Join(" ", statement);
						ExecuteNonQuery(sql);
						_command.Parameters.Clear();
					}

					return;
				}
				catch (Exception)
				{
					try
					{
						foreach (var item in valuesCollection.Skip(inserted))
						{
							InsertInto(database, tableName, item);
						}

					}
					catch (Exception dbe)
					{
						throw (dbe);
					}
				}
				finally
				{
					_command.Parameters.Clear();
				}
			}
		}
		/// <summary>
		/// Returns id of last insert.
		/// </summary>
		/// <returns>The last inserted id.</returns>
		public override int GetLastInsertId()
		{
			return Convert.ToInt32(ExecuteScalar("SELECT @@IDENTITY"));
		}

		/// <summary>
		/// Quotes a table name correct for the SQL-Server.
		/// </summary>
		/// <param name="tableName">The table name.</param>
		/// <returns>The quoted table name.</returns>
		public override string Enquote(string tableName)
		{
			string[] parts = tableName.Split(new[] { "dbo." }, StringSplitOptions.None);
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = parts[i].Replace(QuoteEnd.ToString(), $"{QuoteEnd}{QuoteEnd}");
			}
			return base.Enquote(string.Join("dbo" + QuoteEnd + "." + QuoteStart, parts));
		}

		/// <summary>
		/// Enquote the specified dbName and tableName.
		/// </summary>
		/// <param name="dbName">Db name.</param>
		/// <param name="tableName">Table name.</param>
		public override string Enquote(string dbName, string tableName)
		{
			if (string.IsNullOrEmpty(dbName))
				return Enquote(tableName);
			if (tableName.StartsWith("dbo."))
			{
				tableName = tableName.Substring(4);
			}
			return Enquote(dbName) + ".dbo." + Enquote(tableName);
		}

		/// <summary>
		/// Enquote a name with escape signs for SQL-Server. If a quotationMarks is \0 the string isn't enquoted.
		/// </summary>
		/// <param name="name">The string to enquote with escape.</param>
		/// <returns>Returns the string enquoted with escape signs.</returns>
		public override string EnquoteNameWithEscape(string name)
		{
			var escapeNameBuilder = new StringBuilder();
			if (!QuoteStart.Equals(Convert.ToChar(0)))
			{
				escapeNameBuilder.Append(QuoteStart);
			}

			escapeNameBuilder.Append(name.Replace(QuoteEnd.ToString(), $"{QuoteEnd}{QuoteEnd}"));
			if (!QuoteEnd.Equals(Convert.ToChar(0)))
			{
				escapeNameBuilder.Append(QuoteEnd);
			}

			return escapeNameBuilder.ToString();
		}

		/// <summary>
		/// Tests if a table exists.
		/// </summary>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>True if the table exists, false otherwise. Use TableExists() to determined if databaste exists!</returns>
		public override bool TableExists(string dbName, string tableName)
		{
			if (DbConfig.UseODBC)
				return base.TableExists(dbName, tableName);
			try
			{
				_command.CommandText = "SELECT COUNT(*) FROM " + EnquoteNameWithEscape(dbName) + ".INFORMATION_SCHEMA.TABLES WHERE TABLE_CATALOG= @table_catalog" +
				                       " AND TABLE_NAME= @table_name";
				_command.Parameters.Clear();
				_command.Parameters.Add(new SqlParameter("TABLE_CATALOG", dbName));
				_command.Parameters.Add(new SqlParameter("TABLE_NAME", tableName));
				return Convert.ToBoolean(_command.ExecuteScalar());
			}
			finally
			{
				_command.Parameters.Clear();
			}
		}

		/// <summary>
		/// Tests if a table exists.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <returns>True if the table exists, false otherwise.Use DatabaseExists() to determined if databaste exists!</returns>
		public override bool TableExists(string tableName)
		{
			if (DbConfig.UseODBC)
				return base.TableExists(tableName);
			try
			{
				_command.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_CATALOG= @table_catalog" +
				                       " AND TABLE_NAME= @table_name";
				_command.Parameters.Clear();
				_command.Parameters.Add(new SqlParameter("TABLE_CATALOG", DbConfig.DbName));
				_command.Parameters.Add(new SqlParameter("TABLE_NAME", tableName));
				return Convert.ToBoolean(_command.ExecuteScalar());
			}
			finally
			{
				_command.Parameters.Clear();
			}
		}

		/// <summary>
		/// Tests if a procedure exists.
		/// </summary>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <returns>True if the table exists, false otherwise.Use DatabaseExists() to determined if databaste exists!</returns>
		public override bool ProcedureExists(string dbName, string procedureName)
		{
			if (DbConfig.UseODBC)
				return base.ProcedureExists(dbName, procedureName);
			try
			{
				_command.CommandText =
					"SELECT COUNT(*) FROM " + EnquoteNameWithEscape(dbName) + ".information_schema.routines WHERE routine_type = N'PROCEDURE' " +
					"AND routine_catalog = @routine_catalog" +
					" AND routine_name = @procedure_name";
				_command.Parameters.Clear();
				_command.Parameters.Add(new SqlParameter("routine_catalog", dbName));
				_command.Parameters.Add(new SqlParameter("procedure_name", procedureName));
				return Convert.ToBoolean(_command.ExecuteScalar());
			}
			finally
			{
				_command.Parameters.Clear();
			}
		}

		/// <summary>
		/// Tests if a procedure exists.
		/// </summary>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <returns>True if the procedure exists, false otherwise.</returns>
		public override bool ProcedureExists(string procedureName)
		{
			if (DbConfig.UseODBC)
				return base.ProcedureExists(procedureName);
			try
			{
				_command.CommandText =
					"SELECT COUNT(*) FROM information_schema.routines WHERE routine_type = N'PROCEDURE' " +
					"AND routine_catalog = @routine_catalog" +
					" AND routine_name = @procedure_name";
				_command.Parameters.Clear();
				_command.Parameters.Add(new SqlParameter("routine_catalog", DbConfig.DbName));
				_command.Parameters.Add(new SqlParameter("procedure_name", procedureName));
				return Convert.ToBoolean(_command.ExecuteScalar());
			}
			finally
			{
				_command.Parameters.Clear();
			}
		}

		/// <summary>
		/// Drops a procedure, if it exists.
		/// </summary>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="procedureName">Name of the procedure.</param>
		public override void DropProcedureIfExists(string dbName, string procedureName)
		{
			if (ProcedureExists(dbName, procedureName))
			{
				ExecuteNonQuery("EXEC " + EnquoteNameWithEscape(dbName) + "..sp_executesql N" + GetSqlString("DROP PROCEDURE " + Enquote(procedureName)));
			}
		}

		/// <summary>
		/// Drops a procedure, if it exists.
		/// </summary>
		/// <param name="procedureName">Name of the procedure.</param>
		public override void DropProcedureIfExists(string procedureName)
		{
			if (ProcedureExists(procedureName))
			{
				ExecuteNonQuery("DROP PROCEDURE " + Enquote(procedureName));
			}
		}
		/// <summary>
		/// Drops a table, if it exists.
		/// </summary>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="tableName">Name of the table.</param>
		public override void DropTableIfExists(string dbName, string tableName)
		{
			if (TableExists(dbName, tableName))
			{
				ExecuteNonQuery("DROP TABLE " + Enquote(dbName, tableName));
			}
		}

		/// <summary>
		/// Drops a table, if it exists.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		public override void DropTableIfExists(string tableName)
		{
			if (TableExists(tableName))
			{
				ExecuteNonQuery("DROP TABLE " + Enquote(DbConfig.DbName, tableName));
			}
		}

		/// <summary>
		/// Drops the database if exists.
		/// </summary>
		/// <param name="dbName">Name of the database.</param>
		public override void DropDatabaseIfExists(string dbName)
		{
			if (DatabaseExists(dbName))
			{
				DropDatabase(dbName);
			}
		}

		/// <summary>
		/// Gets the name of all tables of the specified database.
		/// </summary>
		/// <param name="dbName"></param>
		/// <returns>A <see cref="List{T}"/> containing all table names of the specified database.</returns>
		public override List<String> GetTableList(string dbName)
		{
			try
			{
				return GetColumnStringValues("SELECT name FROM " + EnquoteNameWithEscape(dbName) + "..sysobjects WHERE type='U'");
			}
			catch (Exception e)
			{
				throw new Exception("Could not get table list: " + e.Message);
			}
		}

		/// <summary>
		/// Gets the value representing string for the SQL statement.
		/// </summary>
		/// <param name="parameterName">Name of the parameter.</param>
		/// <param name="value">The value.</param>
		/// <param name="paramCount">The count of parameters in this query</param>
		/// <param name="info">Information about columns if available, null otherwise.</param>
		/// <param name="originalColumnName">The name of the original column if available.</param>
		/// <returns>The value string.</returns>
		protected override string GetValueString(string parameterName, object value, ref int paramCount, Dictionary<string, DbColumnInfo> info = null, string originalColumnName = "")
		{
			if (value == null || value is DBNull)
				return "NULL";

			switch (value.GetType().Name)
			{
				case "Boolean":
					return (bool)value ? "1" : "0";
				case "String":

					SqlParameter stringSqlPara;

					if (String.IsNullOrEmpty(originalColumnName) || info == null || !info.Any(x => x.Value.Name == originalColumnName))
					{
						if (value.ToString().Length < 4000)
							stringSqlPara = new SqlParameter(parameterName, SqlDbType.VarChar);
						else
							stringSqlPara = new SqlParameter(parameterName, SqlDbType.Text);
					}

					else
					{

						var col = info.FirstOrDefault(x => x.Value.Name == originalColumnName);

						if (col.Value.OriginalType.ToLower() == "image")
						{
							byte[] byteArray = new byte[value.ToString().Length * 2];
							Buffer.BlockCopy(value.ToString().ToCharArray(), 0, byteArray, 0, byteArray.Length);

							stringSqlPara = new SqlParameter(parameterName, SqlDbType.Image);
							stringSqlPara.Value = byteArray;
						}
						else if (col.Value.OriginalType.ToLower() == "text")
						{
							stringSqlPara = new SqlParameter(parameterName, SqlDbType.Text);
						}
						else if (col.Value.OriginalType.ToLower() == "nvarchar")
						{
							stringSqlPara = new SqlParameter(parameterName, SqlDbType.NVarChar);
						}
						else
						{
							stringSqlPara = new SqlParameter(parameterName, SqlDbType.VarChar);
						}

					}

					if (stringSqlPara.Value == null)
					{
						stringSqlPara.Value = value;
						stringSqlPara.Size = value.ToString().Length;
					}

					_command.Parameters.Add(stringSqlPara);
					var s = "@" + parameterName;
					paramCount++;

					return s;
				case "UInt16":
				case "UInt32":
				case "UInt64":
				case "Int16":
				case "Int32":
				case "Int64":
				case "Byte":
					return GetSqlString(value.ToString());
				case "Double":
				case "Single":
				case "Float":
				case "Decimal":
					return GetSqlString(value.ToString()).Replace(',', '.');
				case "Byte[]":
					var sqlParaByteArray = new SqlParameter(parameterName, SqlDbType.Binary, ((byte[])value).Length);
					_command.Parameters.Add(sqlParaByteArray);
					sqlParaByteArray.Value = value;
					var b = "@" + parameterName;
					paramCount++;
					return b;
				case "DateTime":
					var sqlPara = new SqlParameter(parameterName, SqlDbType.DateTime);
					_command.Parameters.Add(sqlPara);
					sqlPara.Value = SafeDateValue(value);
					var d = "@" + parameterName;
					paramCount++;
					return d;

				case "TimeSpan":
					return ((TimeSpan)value).Ticks.ToString();
				case "Nullable`1":
					if (value.GetType().Equals(typeof(DateTime?))) // the type for nullable DateTime in a object is System.DateTime
					{
						DateTime? nullableDateTime = (DateTime?)value;
						if (nullableDateTime.HasValue)
						{
							var sqlParaDate = new SqlParameter(parameterName, SqlDbType.DateTime);
							_command.Parameters.Add(sqlParaDate);
							sqlParaDate.Value = SafeDateValue(nullableDateTime);
							var dDate = "@" + parameterName;
							paramCount++;

							return dDate;
						}

						return "NULL";
					}
					else if (value.GetType().Equals(typeof(int?)))
					{
						int? nullableInt = (int?)value;
						if (nullableInt.HasValue)
						{
							return nullableInt.Value.ToString();
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(long?)))
					{
						long? nullableLong = (long?)value;
						if (nullableLong.HasValue)
						{
							return nullableLong.Value.ToString();
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(uint?)))
					{
						uint? nullableUint = (uint?)value;
						if (nullableUint.HasValue)
						{
							return nullableUint.Value.ToString();
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(ulong?)))
					{
						ulong? nullableUlong = (ulong?)value;
						if (nullableUlong.HasValue)
						{
							return nullableUlong.Value.ToString();
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(bool?)))
					{
						bool? nullableBool = (bool?)value;
						if (nullableBool.HasValue)
						{
							return nullableBool.Value.ToString();
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(float?)))
					{
						float? nullabbleFloat = (float?)value;
						if (nullabbleFloat.HasValue)
						{
							return nullabbleFloat.Value.ToString().Replace(',', '.');
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(double?)))
					{
						double? nullableDouble = (double?)value;
						if (nullableDouble.HasValue)
						{
							return nullableDouble.Value.ToString().Replace(',', '.');
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(decimal?)))
					{
						decimal? nullableDecimal = (decimal?)value;
						if (nullableDecimal.HasValue)
						{
							return nullableDecimal.Value.ToString().Replace(',', '.');
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(TimeSpan?)))
					{
						TimeSpan? nullableTimespan = (TimeSpan?)value;
						if (nullableTimespan.HasValue)
						{
							// As decimal ticks are really long (18 characters) write them out as a string to avoid GetSqlString limits
							return nullableTimespan.Value.Ticks.ToString();
						}
						return "NULL";
					}
					else
						throw new NotImplementedException(string.Format("Type not implemented: {0}", value.GetType().FullName));
				default:
					SqlParameter para = new SqlParameter(parameterName, SqlDbType.Text);
					_command.Parameters.Add(para);
					para.Value = value.ToString();
					var ss = "@" + parameterName;
					paramCount++;
					return ss;
			}
		}
		private object SafeDateValue(object value)
		{
			var minValue = new DateTime(1753, 1, 1);
			if (value.GetType().Equals(typeof(DateTime)) && (DateTime)value < minValue) //Default startvalue
			{
				return minValue;
			}
			return value;
		}

		/// <summary>
		/// Gets the value representing string for the SQL statement.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The value string.</returns>
		public override string GetValueString(object value)
		{
			if (value == null || value is DBNull)

				return "NULL";
			string s;
			switch (value.GetType().Name)
			{
				case "String":
					s = GetSqlString(value.ToString());
					break;
				case "Byte[]":
					s = null;
					break;
				case "Boolean":
					s = (bool)value ? "1" : "0";
					break;
				case "DateTime":
					s = GetSqlString(((DateTime)SafeDateValue(value)).ToString("yyyy-MM-ddTHH:mm:ss"));
					break;
				case "Double":
				case "Single":
				case "Float":
				case "Decimal":
					s = GetSqlString(value.ToString()).Replace(',', '.');
					break;
				case "TimeSpan":
					return ((TimeSpan)value).Ticks.ToString();
				case "Nullable`1":
					if (value.GetType().Equals(typeof(DateTime?)))
					{
						DateTime? nullableDateTime = (DateTime?)value;
						if (nullableDateTime.HasValue)
						{
							s = GetSqlString(((DateTime)SafeDateValue(nullableDateTime.Value)).ToString("yyyy-MM-ddTHH:mm:ss"));
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(int?)))
					{
						int? nullableInt = (int?)value;
						if (nullableInt.HasValue)
						{
							s = nullableInt.Value.ToString();
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(long?)))
					{
						long? nullableLong = (long?)value;
						if (nullableLong.HasValue)
						{
							s = nullableLong.Value.ToString();
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(uint?)))
					{
						uint? nullableUint = (uint?)value;
						if (nullableUint.HasValue)
						{
							s = nullableUint.Value.ToString();
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(ulong?)))
					{
						ulong? nullableUlong = (ulong?)value;
						if (nullableUlong.HasValue)
						{
							s = nullableUlong.Value.ToString();
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(bool?)))
					{
						bool? nullableBool = (bool?)value;
						if (nullableBool.HasValue)
						{
							s = nullableBool.Value.ToString();
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(float?)))
					{
						float? nullabbleFloat = (float?)value;
						if (nullabbleFloat.HasValue)
						{
							s = nullabbleFloat.Value.ToString().Replace(',', '.');
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(double?)))
					{
						double? nullableDouble = (double?)value;
						if (nullableDouble.HasValue)
						{
							s = nullableDouble.Value.ToString().Replace(',', '.');
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(decimal?)))
					{
						decimal? nullableDecimal = (decimal?)value;
						if (nullableDecimal.HasValue)
						{
							s = nullableDecimal.Value.ToString().Replace(',', '.');
							break;
						}
						return "NULL";
					}
					else if (value.GetType().Equals(typeof(TimeSpan?)))
					{
						TimeSpan? nullableTimespan = (TimeSpan?)value;
						if (nullableTimespan.HasValue)
						{
							// As decimal ticks are really long (18 characters) write them out as a string to avoid GetSqlString limits
							s = nullableTimespan.Value.Ticks.ToString();
							break;
						}
						return "NULL";
					}
					else
						throw new NotImplementedException(string.Format("Type not implemented: {0}", value.GetType().FullName));
				default:
					s = value.ToString();
					break;
			}
			return s;
		}
		/// <summary>
		/// Function to substring parts of a SQL-Server string
		/// </summary>
		/// <param name="value"></param>
		/// <param name="startindex"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		public override string FunctionSubstring(string value, int startindex, int length)
		{
			return "SUBSTRING(" + value + "," + startindex.ToString() + "," + length.ToString() + ")";
		}

		/// <summary>
		/// Renames a table.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="newName">The new name of the table.</param>
		public override void RenameTable(string tableName, string newName)
		{
			ExecuteNonQuery("sp_rename " + GetSqlString(tableName ?? string.Empty) + ", " + GetSqlString(newName ?? string.Empty));
		}

		/// <summary>
		/// Renames the table.
		/// </summary>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="newName">The new name.</param>
		public override void RenameTable(string dbName, string tableName, string newName)
		{
			string currentDb = Connection.Database;
			if (currentDb != dbName)
			{
				Connection.ChangeDatabase(dbName);
			}

			try
			{
				ExecuteNonQuery("sp_rename " + GetSqlString(tableName ?? string.Empty) + ", " + GetSqlString(newName ?? string.Empty));
			}
			finally
			{
				if (currentDb != dbName)
				{
					Connection.ChangeDatabase(currentDb);
				}
			}
		}

		/// <summary>
		/// Renames a column of a table.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="oldName">The former name of the column.</param>
		/// <param name="newName">The new name of the column.</param>
		public override void RenameColumn(string tableName, string oldName, string newName)
		{
			ExecuteNonQuery("sp_rename " + GetSqlString(tableName + "." + oldName) + ", " + GetSqlString(newName ?? string.Empty) + ", 'COLUMN'");
		}

		/// <summary>
		/// Copies the table to a new table with new structure but no values.
		/// </summary>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="newName">The new name of the table.</param>
		public override void CopyTableStructure(string tableName, string newName)
		{
			ExecuteNonQuery(string.Format("SELECT TOP 0 * INTO {1} FROM {0}", Enquote(tableName), Enquote(newName)));
		}

		/// <summary>
		/// Copies the table structure.
		/// </summary>
		/// <param name="dbName">Name of the database.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="newName">New name of the table.</param>
		public override void CopyTableStructure(string dbName, string tableName, string newName)
		{
			ExecuteNonQuery(string.Format("SELECT TOP 0 * INTO {1} FROM {0}", Enquote(dbName, tableName), Enquote(dbName, newName)));
		}

		/// <summary>
		/// Copies the table structure.
		/// </summary>
		/// <param name="dbName">Name of the database.</param>
		/// <param name="tableName">Name of the table.</param>
		/// <param name="newDbName">New name of the database.</param>
		/// <param name="newName">New name of the table.</param>
		public override void CopyTableStructure(string dbName, string tableName, string newDbName, string newName)
		{
			ExecuteNonQuery(string.Format("SELECT TOP 0 * INTO {1} FROM {0}", Enquote(dbName, tableName), Enquote(newDbName, newName)));
		}

		/// <summary>
		/// Gets a list of all column-names of the table of the specified database.
		/// </summary>
		/// <param name="dbName">The name of the database.</param>
		/// <param name="tableName">The name of the needed table.</param>
		/// <returns>Returns a <see cref="System.Collections.Generic.List{String}"/> of all column names of the given table in the given database.</returns>
		public override List<string> GetColumnNames(string dbName, string tableName)
		{
			List<string> values = new List<string>();
			IDataReader reader = null;
			try
			{
				_command.CommandText = "SELECT * FROM " + EnquoteNameWithEscape(dbName) + ".dbo." + EnquoteNameWithEscape(tableName);
				reader = _command.ExecuteReader(CommandBehavior.SchemaOnly);
				for (int i = 0; i < reader.FieldCount; i++)
				{
					string name = reader.GetName(i);
					name = ReplaceSpecialChars(name);
					values.Add(name);
				}
			}
			catch (Exception e)
			{
				throw new Exception(e.Message);
			}
			finally
			{
				if (reader != null && !reader.IsClosed)
				{
					reader.Close();
				}
			}

			return values;
		}

		/// <summary>
		/// Tests if a database exists.
		/// </summary>
		/// <param name="dbName">Name of the database.</param>
		/// <returns>True if the database exists, false otherwise.</returns>
		public override bool DatabaseExists(string dbName)
		{
			object result = ExecuteScalar("SELECT db_id(" + GetSqlString(dbName ?? string.Empty) + ")");
			if (result is DBNull)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets the value of a table for the database.
		/// </summary>
		/// <param name="dbValue">The value.</param>
		/// <returns>A <see cref="System.String"/> reflecting the value for the database </returns>
		public override string DbValueToString(object dbValue)
		{
			return DbValueToStringDefault(dbValue);
		}

		/// <summary>
		/// Adds to the table the auto increment primary column.
		/// </summary>
		/// <param name="tableName">A <see cref="System.String"/>naming the table to which the column should be added.</param>
		/// <param name="columnName">A <see cref="System.String"/>naming the column to add.</param>
		public override void AddAutoIncrementPrimaryColumn(string tableName, string columnName)
		{
			ExecuteNonQuery($"ALTER TABLE {Enquote(tableName)} ADD {Enquote(columnName)} INT NOT NULL IDENTITY");
			ExecuteNonQuery($"ALTER TABLE {Enquote(tableName)} ADD PRIMARY KEY ({Enquote(columnName)})");
		}

		/// <summary>
		/// Adds to the table the auto increment primary column.
		/// </summary>
		/// <param name="dbName"></param>
		/// <param name="tableName">A <see cref="System.String"/>naming the table to which the column should be added.</param>
		/// <param name="columnName">A <see cref="System.String"/>naming the column to add.</param>
		public override void AddAutoIncrementPrimaryColumn(string dbName, string tableName, string columnName)
		{
			ExecuteNonQuery($"ALTER TABLE {Enquote(dbName, tableName)} ADD {Enquote(columnName)} INT NOT NULL IDENTITY");
			ExecuteNonQuery($"ALTER TABLE {Enquote(dbName, tableName)} ADD PRIMARY KEY ({Enquote(columnName)})");
		}

		/// <summary>
		/// Returns an array of stings containing the table's indexes.
		/// </summary>
		/// <param name="tableName">Name of the table who's indexes will be returned. Must not be empty.</param>
		/// <returns>Array of all index names of the table. If the table doesn't have indexes or doesn't exist, an 
		/// empty array is returned.</returns>
		public override string[] GetIndexNames(string tableName)
		{
			List<string> indexNames = new List<string>();

			using (IDataReader reader = ExecuteReader(string.Format("SELECT i.name FROM sys.tables t" +
				" JOIN sys.indexes i ON t.object_id = i.object_id WHERE t.name = {0}", GetSqlString(tableName ?? string.Empty))))
			{
				while (reader.Read())
				{
					indexNames.Add(reader.GetString(0));
				}
			}

			return indexNames.ToArray();
		}

		/// <summary>
		/// Returns an array of stings containing the table's indexes.
		/// </summary>
		/// <param name="dbName">Name of the table in which the table is. Must not be empty.</param>
		/// <param name="tableName">Name of the table who's indexes will be returned. Must not be empty.</param>
		/// <returns>Array of all index names of the table. If the table doesn't have indexes or doesn't exist, an
		/// empty array is returned.</returns>
		public override string[] GetIndexNames(string dbName, string tableName)
		{
			List<string> indexNames = new List<string>();

			using (IDataReader reader = ExecuteReader(string.Format("SELECT i.name FROM {0}.sys.tables t" +
				" JOIN {0}.sys.indexes i ON t.object_id = i.object_id WHERE t.name = {1}", EnquoteNameWithEscape(dbName), GetSqlString(tableName ?? string.Empty))))
			{
				while (reader.Read())
				{
					indexNames.Add(reader.GetString(0));
				}
			}

			return indexNames.ToArray();
		}

		/// <summary>
		/// Prepares create from select.
		/// </summary>
		/// <param name="dbNameFrom">Name of the db name from.</param>
		/// <param name="tableNameFrom">Name of the table name from.</param>
		/// <param name="selection">The selection.</param>
		/// <param name="dbNameCreate">Name of the db name create.</param>
		/// <param name="tableNameCreate">Name of the table name create.</param>
		/// <returns>A <see cref="string"/> containing the query for create from select</returns>
		public override string PrepareCreateFromSelect(string dbNameFrom, string tableNameFrom, string selection, string dbNameCreate, string tableNameCreate)
		{
			return string.Format("SELECT {0} INTO {1} FROM {2}", selection, Enquote(dbNameCreate, tableNameCreate), Enquote(dbNameFrom, tableNameFrom));
		}

		/// <summary>
		/// Gets the procedure definition.
		/// </summary>
		/// <param name="dbName">Name of the db.</param>
		/// <param name="procedureName">Name of the procedure.</param>
		/// <returns>A <see cref="string" /> containing the procedure definition</returns>
		public override string GetProcedureDefinition(string dbName, string procedureName)
		{
			StringBuilder builder = new StringBuilder();
			using (IDataReader reader = ExecuteReader(string.Format("EXEC {0}..sp_helptext {1}", EnquoteNameWithEscape(dbName), GetSqlString(Enquote(procedureName)))))
			{
				while (reader.Read())
				{
					builder.Append(reader.GetString(0));
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Creates a new table in the database with a given collection of <see cref="DbColumnInfo"/>
		/// </summary>
		/// <param name="tableName">A <see cref="string"/>Name of the table</param>
		/// <param name="fields"><see cref="DbColumnInfo"/> containing the column information</param>
		/// <param name="engine"> DEPRECATED option for MySQL - not in use for SQL server</param>
		public override void CreateTable(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
		{
			try
			{
				string statement = "CREATE TABLE " + Enquote(tableName) + " " + CreateTableFields(fields);
				ExecuteNonQuery(statement);
			}
			catch (Exception e)
			{
				throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(tableName) + ": " + e.Message, e);
			}
		}

		/// <summary>
		/// Creates a new table in the database with a given collection of <see cref="DbColumnInfo"/>
		/// </summary>
		/// <param name="database"></param>
		/// <param name="tableName">A <see cref="string"/>Name of the table</param>
		/// <param name="fields"><see cref="DbColumnInfo"/> containing the column information</param>
		/// <param name="engine"> DEPRECATED option for MySQL - not in use for SQL server</param>
		public override void CreateTable(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
		{
			try
			{
				string statement = "CREATE TABLE " + Enquote(database, tableName) + " " + CreateTableFields(fields);
				ExecuteNonQuery(statement);
			}
			catch (Exception e)
			{
				throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(database, tableName) + ": " + e.Message, e);
			}
		}


		/// <summary>
		/// Creates a new table in the database with a given collection of <see cref="DbColumnInfo"/>
		/// </summary>
		/// <param name="tableName">A <see cref="string"/>Name of the table</param>
		/// <param name="fields"><see cref="DbColumnInfo"/> containing the column information</param>
		/// <param name="engine"> DEPRECATED option for MySQL - not in use for SQL server</param>
		public override void CreateTableIfNotExists(string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
		{
			try
			{
				string statement = "IF OBJECT_ID(" + GetSqlString(Enquote(tableName)) + ", 'U') IS NULL CREATE TABLE " + Enquote(tableName) + " " + CreateTableFields(fields);
				ExecuteNonQuery(statement);
			}
			catch (Exception e)
			{
				throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(tableName) + ": " + e.Message, e);
			}
		}

		/// <summary>
		/// Creates a new table in the database with a given collection of <see cref="DbColumnInfo"/>
		/// </summary>
		/// <param name="database"></param>
		/// <param name="tableName">A <see cref="string"/>Name of the table</param>
		/// <param name="fields"><see cref="DbColumnInfo"/> containing the column information</param>
		/// <param name="engine"> DEPRECATED option for MySQL - not in use for SQL server</param>
		public override void CreateTableIfNotExists(string database, string tableName, IEnumerable<DbColumnInfo> fields, string engine = "")
		{
			try
			{
				string statement = "IF OBJECT_ID(" + GetSqlString(Enquote(database, tableName)) + ", 'U') IS NULL CREATE TABLE " + Enquote(database, tableName) + " " +
				                   CreateTableFields(fields);
				ExecuteNonQuery(statement);
			}
			catch (Exception e)
			{
				throw new Exception("Fehler beim Erzeugen der Tabelle " + Enquote(database, tableName) + ": " + e.Message, e);
			}
		}

		private string CreateTableFields(IEnumerable<DbColumnInfo> fields)
		{
			List<string> primaryFields = new List<string>();
			StringBuilder queryBuilder = new StringBuilder();
			queryBuilder.Append("(");

			foreach (DbColumnInfo field in fields)
			{
				queryBuilder.Append(CreateTableField(field) + ",");
				if (field.IsPrimaryKey)
				{
					primaryFields.Add(field.Name);
				}
			}

			if (primaryFields.Count > 0)
			{
				queryBuilder.Append("PRIMARY KEY (");
				for (int i = 0; i < primaryFields.Count; i++)
				{
					if (i > 0) queryBuilder.Append(",");
					queryBuilder.Append(Enquote(primaryFields[i]));
				}
				queryBuilder.Append("),");
			}

			// remove the last ',' and append ')' to close sql statement
			return queryBuilder.ToString().Remove(queryBuilder.Length - 1) + ")";
		}

		private string CreateTableField(DbColumnInfo field)
		{
			string statement = Enquote(field.Name) + " ";
			switch (field.Type)
			{
				case DbColumnTypes.DbText:
					if (field.MaxLength > 4000 || field.MaxLength == -1)
					{
						statement += "NVARCHAR(MAX)";
					}
					else
					{
						statement += "VARCHAR(4000)";
					}
					break;
				case DbColumnTypes.DbBool:
					statement += "BIT";
					break;
				case DbColumnTypes.DbDate:
					statement += "DATETIME2";
					break;
				case DbColumnTypes.DbDateTime:
					statement += "DATETIME2";
					break;
				case DbColumnTypes.DbInt:
					if (field.AutoIncrement)
					{
						statement += "INT IDENTITY(1,1)";
					}
					else
					{
						statement += "INT";
					}
					break;
				case DbColumnTypes.DbBigInt:
					statement += "BIGINT";
					break;
				case DbColumnTypes.DbLongText:
					if (field.MaxLength > 8000 || field.MaxLength == -1)
					{
						statement += "TEXT";
					}
					else
					{
						statement += "VARCHAR(8000)";
					}
					break;
				case DbColumnTypes.DbNumeric:
					statement += $"NUMERIC({field.MaxLength},{field.NumericScale})";
					break;
				case DbColumnTypes.DbTime:
					statement += "DATETIME2";
					break;
				case DbColumnTypes.DbBinary:
					statement += "image";
					break;
				default:
					throw new NotImplementedException(field.Name + " with type" + field.Type.ToString() +
													  " and with original type" + field.OriginalType);
			}

			if (field.AllowDBNull)
			{
				statement += " NULL ";
			}
			else
			{
				statement += " NOT NULL ";
			}

			if (field.HasDefaultValue)
			{
				statement += "DEFAULT " + field.DefaultValue + " ";
			}

			return statement;
		}

		/// <summary>
		/// Creates the index.
		/// </summary>
		/// <param name="tableName">Table name.</param>
		/// <param name="indexName">The name of the Index.</param>
		/// <param name="columns">The Columns which are to be indexed.</param>
		/// <param name="indexLength">Index length should be OMITTED in SQl Server</param>
		public override void CreateIndex(string tableName, string indexName, IEnumerable<string> columns, int indexLength)
		{
			string indexQuery = "CREATE NONCLUSTERED INDEX " + Enquote(indexName) + " ON " + Enquote(tableName) + " (";
			indexQuery = columns.Aggregate(indexQuery, (current, column) => current + (Enquote(column) + ","));
			indexQuery = indexQuery.Remove(indexQuery.Length - 1, 1);
			indexQuery += ")";
			ExecuteNonQuery(indexQuery);
		}

		/// <summary>
		/// Determines whether the specified index is existing.
		/// </summary>
		/// <param name="table">The table.</param>
		/// <param name="columns">The columns.</param>
		/// <returns>
		/// 	<c>true</c> if [is index existing] [the specified table]; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsIndexExisting(string table, List<string> columns)
		{
			return IsIndexExisting(DbConfig.DbName, table, columns);
		}

		/// <summary>
		/// Determines whether the specified index is existing.
		/// </summary>
		/// <param name="database">The database.</param>
		/// <param name="table">The table.</param>
		/// <param name="columns">The columns.</param>
		/// <returns>
		/// 	<c>true</c> if an index for the given database and table exists; otherwise, <c>false</c>.
		/// </returns>
		public override bool IsIndexExisting(string database, string table, List<string> columns)
		{
			var indices = new Dictionary<string, List<string>>(StringComparer.InvariantCultureIgnoreCase);
			var db = EnquoteNameWithEscape(database);
			var query = $"SELECT {db}.sys.columns.name as column_name, {db}.sys.indexes.name as index_name FROM {db}.sys.tables, {db}.sys.indexes, {db}.sys.index_columns, {db}.sys.columns WHERE ({db}.sys.tables.object_id = {db}.sys.indexes.object_id AND {db}.sys.tables.object_id = {db}.sys.index_columns.object_id AND {db}.sys.tables.object_id = {db}.sys.columns.object_id AND {db}.sys.indexes.index_id = {db}.sys.index_columns.index_id AND {db}.sys.index_columns.column_id = {db}.sys.columns.column_id) AND {db}.sys.tables.name = {GetSqlString(table ?? string.Empty)}";

			using (var reader = ExecuteReader(query))
			{
				while (reader.Read())
				{
					var indexName = reader.GetString(1);
					if (indices.ContainsKey(indexName))
					{
						indices[indexName].Add(reader.GetString(0).ToLower());
						indices[indexName].Sort();
					}
					else
					{
						indices.Add(indexName, new List<string> { reader.GetString(0).ToLower() });
					}
				}
			}

			// Convert all columns to lowercase for the following operations
			var columnsToLower = columns.Select(column => column.ToLower()).ToList();

			// a list to lower does not ignore the case
			return indices.Values.Any(v => v.All(columnsToLower.Contains) && columnsToLower.All(v.Contains));
		}

		/// <summary>
		/// Loads data from a CSV file.
		/// </summary>
		/// <param name="info"></param>
		public override void LoadCSVData(CsvInformation info)
		{
			var loadQuery =
				" BULK INSERT " + Enquote(info.Database, info.TableName) + " FROM " +
				   GetSqlString(info.FileName) + " WITH (CODEPAGE = '" + Encoding.GetEncoding(info.Encoding).CodePage + "', FIELDTERMINATOR = " +
				   GetSqlString(info.FieldSeperator) + ", ROWTERMINATOR = " + GetSqlString(info.LineSeperator) + ", FIRSTROW = " + (info.IgnoreLines + 1) + ", KEEPIDENTITY)";

			ExecuteNonQuery(loadQuery);
		}

		/// <summary>
		/// Copies Bulk-Data from one database to another.
		/// </summary>
		/// <param name="holder"></param>
		public long SqlCopy(IBulkDataHolder holder)
		{
			if (holder == null)
				throw new NoNullAllowedException("Parameter:holder");
			if (holder.Reader == null)
				throw new NoNullAllowedException("Parameter:holder.Reader");
			if (holder.Progress == null)
				throw new NoNullAllowedException("Parameter:holder.Progress");
			if (string.IsNullOrEmpty(holder.TableName))
				throw new NoNullAllowedException("Parameter:holder.TableName");
			if (holder.BatchSize < 1)
				holder.BatchSize = 100;

			using (var connection = new SqlConnection(ConnectionString))
			{
				connection.Open();

				using (var bulkCopy = new SqlBulkCopy(connection))
				{
					bulkCopy.DestinationTableName = holder.TableName;
					bulkCopy.BatchSize = holder.BatchSize;
					bulkCopy.SqlRowsCopied += holder.Progress;
					bulkCopy.NotifyAfter = holder.BatchSize;

					foreach (DbColumnInfo columnInfo in holder.ColumnInfos)
					{
						var map = new SqlBulkCopyColumnMapping(columnInfo.Name, columnInfo.Name);
						bulkCopy.ColumnMappings.Add(map);
					}

					long beforecnt, aftercnt;
					SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM " + Enquote(holder.TableName) + ";", connection);

					try
					{
						// get count before
						beforecnt = Convert.ToInt64(cmd.ExecuteScalar());
						// create a validating data reader
						using (var validatingDataReader = new ValidatingDataReader(holder.Reader, connection, bulkCopy, this,
																				   holder))
						{
							// run the copy
							bulkCopy.WriteToServer(validatingDataReader);
						}
						//get count after
						aftercnt = Convert.ToInt64(cmd.ExecuteScalar());
					}
					finally
					{
						// finally close the underlaying datareader
						holder.Reader.Close();
					}
					return aftercnt - beforecnt;
				}
			}
		}

		/// <summary>
		/// Copies doc values tree from old to new document
		/// </summary>
		/// <param name="oldDocId">The old document id.</param>
		/// <param name="newDocId">The new document id.</param>
		public override void CopyValuesTree(int oldDocId, int newDocId)
		{
			string dbName = EnquoteNameWithEscape(DbConfig.DbName);
			string query = $@"INSERT INTO " + dbName + @".dbo.values_gaap (parent_id, document_id, id, elem_id, value, cb_value_other, supress_warning_messages, auto_computation_enabled, send_account_balances, comment)
								SELECT 
									(SELECT a2.newid
									  FROM (
											SELECT ((SELECT MAX(r.id) 
													FROM " + dbName + @".dbo.values_gaap as r) + row_number() over (order by a1.id)) as newid, a1.id
									    FROM " + dbName + @".dbo.values_gaap as a1 WHERE document_id = " + oldDocId + @") as a2 WHERE a2.id = e.parent_id), "
									 + newDocId + ",(SELECT MAX(r.id) from " + dbName + @".dbo.values_gaap as r) + row_number() over (order by e.id), e.elem_id, e.value, e.cb_value_other, e.supress_warning_messages, e.auto_computation_enabled, e.send_account_balances, e.comment
									FROM " + dbName + @".dbo.values_gaap  as e where e.document_id = " + oldDocId +
									@" order by e.id";
			ExecuteNonQuery(query);

			query = $@"INSERT INTO " + dbName + @".dbo.values_gcd (parent_id, document_id, id,elem_id,value, cb_value_other, supress_warning_messages, auto_computation_enabled, send_account_balances, comment)
								SELECT 
									(SELECT a2.newid
									  FROM (
											SELECT ((SELECT MAX(r.id) 
													FROM " + dbName + @".dbo.values_gcd as r) + row_number() over (order by a1.id)) as newid, a1.id
									    FROM " + dbName + @".dbo.values_gcd as a1 WHERE document_id = " + oldDocId + @") as a2 WHERE a2.id = e.parent_id), "
									 + newDocId + ", (SELECT MAX(r.id) from " + dbName + @".dbo.values_gcd as r) + row_number() over (order by e.id), e.elem_id, e.value, e.cb_value_other, e.supress_warning_messages, e.auto_computation_enabled, e.send_account_balances, e.comment
									FROM " + dbName + @".dbo.values_gcd  as e where e.document_id = " + oldDocId +
									@" order by e.id";
			ExecuteNonQuery(query);
		}

		/// <summary>
		/// Copies the rights for specific content type and reference id
		/// </summary>
		/// <param name="level">The content type ((1) authority, (2) report, (3) financial year, (4) document, (5) config)
		///  referring to the rightNew.</param>
		/// <param name="oldId">The old id.</param>
		/// <param name="newId">The new id.</param>
		public override void CopyRights(int level, int oldId, int newId)
		{
			string dbName = EnquoteNameWithEscape(DbConfig.DbName);
			string query = $@"INSERT INTO " + dbName + @".dbo.rights( id, role_id, content_type, ref_id, rights)
								SELECT ((SELECT MAX(r.id) 
										FROM " + dbName + @".dbo.rights as r) + row_number() over (order by q.id)), q.role_id, q.content_type, "
										+ newId + @", q.rights
									FROM " + dbName + @".dbo.rights  as q WHERE q.content_type = " + level + " and q.ref_id = " + oldId;
			ExecuteNonQuery(query);
		}

		/// <summary>
		/// Updates financial year of document
		/// </summary>
		/// <param name="financialYearId">The id of the document's financial year</param>
		/// <param name="newDocId">The new document id to update.</param>
		public override void UpdateFinancialYear(int financialYearId, int newDocId)
		{
			string query = $@"UPDATE " + EnquoteNameWithEscape(DbConfig.DbName) + @".dbo.documents SET financial_year_id = " + financialYearId + " WHERE id = " + newDocId;
			ExecuteNonQuery(query);
		}
	}
}
