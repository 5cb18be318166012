/*
 * Configure wraps an NLog logger for fluent property setup. SetVariable changes a configuration
 * variable and reapplies the configuration to existing loggers, which needs
 * LogManager.Configuration to be non-null. GetAllRules lazily yields the top-level rules, then
 * each deeper level of ChildRules, level by level.
 */
using Logger.Common;
using NLog.Config;
using System.Collections.Generic;
using System.Linq;

namespace NLog.Extended
{
    public static class NLogExtensions
    {
        public static IInitLogger Configure(this ILogger logger)
        {
			return new ConfiguredLogger(logger);
        }

        public static void SetVariable(string name, string value)
        {
			LogManager.Configuration.Variables[name] = value;
			LogManager.ReconfigExistingLoggers();
		}

		public static IEnumerable<LoggingRule> GetAllRules(this LoggingConfiguration configuration)
		{
			var rules = configuration.LoggingRules.AsEnumerable();
			while (rules.Any())
			{
				foreach (var rule in rules)
				{
					yield return rule;
				}
				rules = rules.SelectMany(x => x.ChildRules);
			}
		}
	}
}
