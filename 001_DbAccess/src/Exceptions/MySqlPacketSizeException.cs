using System;

namespace DbAccess.Exceptions
{
	#region Specific Exceptions
	/// <summary>
	/// Occurres if Command with Packet size exceedes buffer property of MySql Server.
	/// </summary>
	public class MySqlPacketSizeException : Exception
	{
		/// <summary>
		/// Standard constructor set, so callers can wrap the driver's original exception as inner.
		/// </summary>
		public MySqlPacketSizeException() : base() { }
		public MySqlPacketSizeException(string message) : base(message) { }
		public MySqlPacketSizeException(string message, Exception inner) : base(message, inner) { }
	}
	#endregion
}
