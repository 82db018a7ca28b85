/*
 * Wraps an ADODB Command behind the ADO.NET IDbCommand interface. The CommandText and Connection
 * setters pass their values straight to the wrapped Command, while the getters return local
 * copies. ExecuteReader hands this whole object to AdoDataReader, and ExecuteScalar runs the
 * Command directly.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using ADODB;


namespace DbAccess.DbSpecific.ADO
{
	public class AdoCommand : IDbCommand, IDisposable
	{
		private IDbConnection conn;
		private string commText;


		public AdoCommand()
		{
			// A new ADODB Command is created. CommandType is then fixed to text, so CommandText is
			// sent as literal SQL.
			Command = new Command();
			Command.CommandType = CommandTypeEnum.adCmdText;
		}

		public ADODB.Command Command { get; private set; }

		public string CommandText
		{
			get
			{
				return commText;
			}
			set
			{
				commText = value;
				Command.CommandText = value;
			}
		}

		/// <summary>
		/// Stored only here and never passed to the wrapped Command, so it does not change ADODB's
		/// timeout.
		/// </summary>
		public int CommandTimeout { get; set; }

		/// <summary>
		/// Independent of the ADODB CommandType, which stays adCmdText whatever value is set here.
		/// </summary>
		public CommandType CommandType { get; set; }

		public IDbConnection Connection
		{
			get
			{
				return conn;
			}
			set
			{
				// Assigned before the cast below, so a non-AdoConnection value still ends up
				// stored here even though the cast throws.
				conn = value;

				Command.ActiveConnection = ((AdoConnection)value).Connection;
			}
		}

		public IDataParameterCollection Parameters
		{
			get
			{
				throw new NotImplementedException();
			}
		}

		public IDbTransaction Transaction
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public UpdateRowSource UpdatedRowSource
		{
			get
			{
				throw new NotImplementedException();
			}
			set
			{
				throw new NotImplementedException();
			}
		}

		public void Cancel()
		{
			Command.Cancel();
		}

		public IDbDataParameter CreateParameter()
		{
			throw new NotImplementedException();
		}

		public int ExecuteNonQuery()
		{
			throw new NotImplementedException();
		}

		public IDataReader ExecuteReader(CommandBehavior behavior)
		{
			throw new NotImplementedException();
		}

		public IDataReader ExecuteReader()
		{
		    return new AdoDataReader(this);
		}


		public object ExecuteScalar()
		{
			object recordsAffected = new object();
		    // Execute returns a Recordset, and Fields[0].Value is the first column of its current
		    // (first) row. The placeholder object is replaced by the out argument.
		    return Command.Execute(out recordsAffected).Fields[0].Value;
		}

		public void Prepare()
		{
			throw new NotImplementedException();
		}

		public void Dispose()
		{
		}
	}
}
