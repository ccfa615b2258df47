using System;
using System.Collections.Generic;

namespace LoggerService
{
	/// <summary>
	/// The logging service's contract.
	/// </summary>
	public interface ILoggerService
	{
		/// <summary>
		/// The service's clock.
		/// </summary>
		DateTime ServerTime();

		/// <summary>
		/// Stores one log entry of an account's application, at its time in server UTC.
		/// </summary>
		void PostLog(Guid accountID, Guid? playerID, DateTime time, string type, string application, Dictionary<string, string> values);
	}
}
