/*
 * Wraps an NLog logger so that every event it writes carries a shared set of key/value properties.
 * Its level methods can skip the level check when force is set. Configure returns it as
 * IInitLogger: callers chain SetProperty, then Done hands back the same object as the common
 * logger. Each level method goes through one of two private Log overloads, which build a
 * LogEventInfo and copy the properties into it.
 */
using Logger.Common;
using NLog.Layouts;
using NLog.Config;
using NLog.Targets;
using System;
using System.Collections.Generic;

namespace NLog.Extended
{
    public class ConfiguredLogger : global::Logger.Common.ILogger, IInitLogger
    {
		private readonly ILogger _logger;
		private readonly Dictionary<string, object> _properties;
		/// <summary>
		/// Read only in the constructor and stays null without a configuration or a "useraction"
		/// variable, which turns UserAction into a no-op.
		/// </summary>
		private string _userActionPrefix;

		public ConfiguredLogger(ILogger logger)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_properties = new Dictionary<string, object>();

			// Configuration is null when NLog has no config loaded, so it is checked before
			// Variables is read.
			if (LogManager.Configuration != null && LogManager.Configuration.Variables.TryGetValue("useraction", out var layout))
			{
				_userActionPrefix = layout.Text;
			}
		}

		public bool IsTraceEnabled => _logger.IsTraceEnabled;

		public bool IsDebugEnabled => _logger.IsDebugEnabled;

		public bool IsInfoEnabled => _logger.IsInfoEnabled;

		public bool IsWarnEnabled => _logger.IsWarnEnabled;

		public bool IsErrorEnabled => _logger.IsErrorEnabled;

		public bool IsFatalEnabled => _logger.IsFatalEnabled;


		public IDictionary<string, object> Properties => _properties;


		public void Trace(string message, bool force = false)
		{
			// force skips only this enabled check; the event is still passed to _logger.Log.
			if (force || IsTraceEnabled)
			{
				Log(LogLevel.Trace, message);
			}
		}

		public void Debug(string message, bool force = false)
		{
			if (force || IsDebugEnabled)
			{
				Log(LogLevel.Debug, message);
			}
		}

		public void Debug(Exception ex, string message, bool force = false)
		{
			if (force || IsDebugEnabled)
			{
				Log(LogLevel.Debug, ex, message);
			}
		}

		public void Warn(string message, bool force = false)
		{
			if (force || IsWarnEnabled)
			{
				Log(LogLevel.Warn, message);
			}
		}

		public void Error(string message, bool force = false)
		{
			if (force || IsErrorEnabled)
			{
				Log(LogLevel.Error, message);
			}
		}

		public void Error(Exception ex, bool force = false)
		{
			if (force || IsErrorEnabled)
			{
				Log(LogLevel.Error, ex, null);
			}
		}

		public void Error(Exception ex, string message, bool force = false)
		{
			if (force || IsErrorEnabled)
			{
				Log(LogLevel.Error, ex, message);
			}
		}

		public void Fatal(string message, bool force = false)
		{
			if (force || IsFatalEnabled)
			{
				Log(LogLevel.Fatal, message);
			}
		}

		public void Fatal(Exception ex, string message, bool force = false)
		{
			if (force || IsFatalEnabled)
			{
				Log(LogLevel.Fatal, ex, message);
			}
		}

		public void Info(string message, bool force = false)
		{
			if (force || IsInfoEnabled)
			{
				Log(LogLevel.Info, message);
			}
		}

		/// <summary>
		/// Goes through Info, so it is dropped when Info is disabled unless forced; with prefix
		/// "[UA] " and message "Save" it logs "[UA] Save".
		/// </summary>
		public void UserAction(string message, bool force = false)
		{
			if (!string.IsNullOrEmpty(_userActionPrefix))
			{
				Info($"{_userActionPrefix}{message}", force);
			}
		}

		public global::Logger.Common.ILogger Clone(string clonedLoggerName)
		{
			// Entries are copied one by one, so later SetProperty calls on either logger do not
			// affect the other, though the values are shared references.
			var cloned = new ConfiguredLogger(LogManager.GetLogger(clonedLoggerName));
			foreach(var property in _properties)
			{
				cloned.Properties[property.Key] = property.Value;
			}
			return cloned;
		}

		private void Log(LogLevel logLevel, string message)
		{
			var logEvent = new LogEventInfo(logLevel, _logger.Name, message);
			foreach (var property in _properties)
			{
				// Each event gets the properties as they are at the moment of logging.
				logEvent.Properties[property.Key] = property.Value;
			}
			_logger.Log(logEvent);
		}

		private void Log(LogLevel logLevel, Exception ex, string message)
		{
			// Passes no format provider and no parameters; Error(Exception) reaches here with a
			// null message.
			var logEvent = new LogEventInfo(logLevel, _logger.Name, null, message, null, ex);
			foreach (var property in _properties)
			{
				logEvent.Properties[property.Key] = property.Value;
			}
			_logger.Log(logEvent);
		}

		public IInitLogger SetProperty(string name, object value)
		{
			// A repeated name overwrites the old value instead of throwing; returning this allows
			// chaining.
			_properties[name] = value;
			return this;
		}

		/// <summary>
		/// Explicit, so Done is reachable only through IInitLogger, and it returns the same
		/// instance.
		/// </summary>
		global::Logger.Common.ILogger IInitLogger.Done()
		{
			return this;
		}
	}
}
