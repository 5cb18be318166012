/*
 * String keys for logger properties and variables, held in mutable static fields.
 */
namespace NLog.Extended
{
    public static class LoggerProperties
    {
		public static string LogDirectory = "logDir";
		public static string JobName = "jobName";
		public static string LogSessionDate = "logSessionDate";
		public static string PipeName = "pipeName";
		public static string RelativeDirectory = "relativeDir";
	}
}
