/*
 * Fluent setup: set properties, then Done yields the logger.
 */
namespace NLog.Extended
{
	public interface IInitLogger
	{
		IInitLogger SetProperty(string name, object value);
		global::Logger.Common.ILogger Done();
	}
}
