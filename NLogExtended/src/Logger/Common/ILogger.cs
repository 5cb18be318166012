using System;
using System.Collections.Generic;

namespace Logger.Common
{
	/// <summary>
	/// Logging surface handed out by IInitLogger.Done() and Clone(); force writes an entry even
	/// when its level is disabled on the logger.
	/// </summary>
	public interface ILogger
	{
		bool IsTraceEnabled { get; }
		bool IsDebugEnabled { get; }
		bool IsInfoEnabled { get; }
		bool IsWarnEnabled { get; }
		bool IsErrorEnabled { get; }
		bool IsFatalEnabled { get; }

		/// <summary>
		/// Added to every entry the logger writes.
		/// </summary>
		IDictionary<string, object> Properties { get; }

		void Trace(string message, bool force = false);
		void Debug(string message, bool force = false);
		void Debug(Exception ex, string message, bool force = false);
		void Info(string message, bool force = false);
		void Warn(string message, bool force = false);
		void Error(string message, bool force = false);
		void Error(Exception ex, bool force = false);
		void Error(Exception ex, string message, bool force = false);
		void Fatal(string message, bool force = false);
		void Fatal(Exception ex, string message, bool force = false);

		/// <summary>
		/// Writes at Info level with the "useraction" variable's prefix.
		/// </summary>
		void UserAction(string message, bool force = false);

		ILogger Clone(string clonedLoggerName);
	}
}
