/*
 * Checks the configured-logger extensions on NLog. Configure, SetProperty and Done build a logger
 * that attaches properties to each entry, and Clone copies those properties. UserAction prefixes
 * messages from a configuration variable, while SetVariable and GetAllRules work on the active
 * configuration. Every test writes to an in-memory target and compares the rendered lines.
 */
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Extended;
using NLog.Targets;
using Xunit;

namespace Security.Tests.NLogExtended
{
    /// <summary>
    /// The tests replace the global LogManager configuration, so they share a collection and do not
    /// run in parallel with other tests in it.
    /// </summary>
    [Collection("NLog")]
    public class ConfiguredLoggerTests
    {
        private readonly MemoryTarget _target = new MemoryTarget { Layout = "${level}|${message}|${event-properties:item=job}" };

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts with a fresh
        /// configuration, the "[user] " prefix variable and an Info-to-Fatal rule.
        /// </summary>
        public ConfiguredLoggerTests()
        {
            var config = new LoggingConfiguration();
            config.Variables["useraction"] = "[user] ";
            config.AddRule(LogLevel.Info, LogLevel.Fatal, _target);
            LogManager.Configuration = config;
        }

        [Fact]
        public void DoneGivesALoggerWhoseEntriesCarryTheProperties()
        {
            Logger.Common.ILogger logger = LogManager.GetLogger("jobs").Configure().SetProperty("job", "j1").Done();

            logger.Info("started");
            logger.Debug("hidden");
            // Even with force: true, no debug line appears in the expected logs, so force does not
            // get past the rule's Info minimum.
            logger.Debug("forced", force: true);
            logger.UserAction("clicked");

            Assert.Equal(new[] { "Info|started|j1", "Info|[user] clicked|j1" }, _target.Logs);
        }

        [Fact]
        public void CloneWritesUnderItsNameWithASnapshotOfTheProperties()
        {
            var logger = LogManager.GetLogger("jobs").Configure().SetProperty("job", "j1").Done();
            var clone = logger.Clone("other");
            // This change comes after cloning, and the clone still writes "j1", so Clone took a
            // snapshot of the properties.
            logger.Properties["job"] = "changed";

            clone.Error(new System.InvalidOperationException("boom"), "failed");

            Assert.Equal("Error|failed|j1", _target.Logs.Single());
            Assert.Equal("j1", clone.Properties["job"]);
        }

        [Fact]
        public void UserActionIsDroppedWithoutThePrefixVariable()
        {
            // Without this variable, UserAction writes nothing, even when forced.
            LogManager.Configuration.Variables.Remove("useraction");
            var logger = LogManager.GetLogger("jobs").Configure().Done();

            logger.UserAction("clicked", force: true);

            Assert.Empty(_target.Logs);
        }

        [Fact]
        public void SetVariableReachesLayoutsAndGetAllRulesWalksChildRules()
        {
            var config = LogManager.Configuration;
            var child = new LoggingRule("child.*", LogLevel.Warn, _target);
            config.LoggingRules[0].ChildRules.Add(child);
            _target.Layout = "${var:suffix}";

            NLogExtensions.SetVariable("suffix", "v2");
            // The child rule matches only "child.*" loggers, so this warning is written once,
            // through the parent rule.
            LogManager.GetLogger("x").Warn("ignored");

            Assert.Equal("v2", _target.Logs.Single());
            Assert.Equal(new[] { config.LoggingRules[0], child }, config.GetAllRules());
        }
    }
}
