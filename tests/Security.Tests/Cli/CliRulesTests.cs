/*
 * Calls the CLI's argument parsing, connection validation, settings storage, policy parsing and
 * exit-code mapping directly in the test process, without starting aisa. Parsing stores its
 * results in static members of SetSettingsCommandParameters and CommandParameters, so each test
 * checks them right after the call that loads them.
 */
using System;
using System.IO;
using System.Linq;
using AI.Cli.Shell;
using AI.Cli.Shell.Helpers;
using AI.Common;
using AI.Common.BaseScanAgent;
using AI.Common.Exceptions;
using AI.Common.Options;
using Messages.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Cli
{
    /// <summary>
    /// The rules the CLI's jobs rest on, called in process.
    /// </summary>
    public class CliRulesTests
    {
        [Fact]
        public void SetSettingsArgumentsAreReadLooselyButDetectedExactly()
        {
            // Upper-case -U and -T are still read. -T comes last with no value after it, so the
            // token becomes an empty string.
            SetSettingsCommandParameters.Load(new[] { "--set-settings", "-U", "http://h/", "-T" });
            Assert.Equal(("http://h/", string.Empty), (SetSettingsCommandParameters.ServerUrl, SetSettingsCommandParameters.AccessToken));

            // The command is found anywhere in the arguments, not only first.
            Assert.True(SetSettingsCommandParameters.CommandIsSet(new[] { "-u", "x", "--set-settings" }));
            // Finding the command is case-sensitive, unlike reading its values.
            Assert.False(SetSettingsCommandParameters.CommandIsSet(new[] { "--SET-SETTINGS" }));
            // A null argument array counts as the command not being set and does not throw.
            Assert.False(SetSettingsCommandParameters.CommandIsSet(null));
            Assert.True(SetSettingsCommandParameters.IsConnectionSettingsSet(new[] { "-t", "a", "-u", "b" }));
            // Both -t and -u must be lower case to count as connection settings.
            Assert.False(SetSettingsCommandParameters.IsConnectionSettingsSet(new[] { "-T", "a", "-u", "b" }));
        }

        [Fact]
        public void ScanOptionsAreReadFromTheCommandLine()
        {
            // The option name is upper case here, yet it is still read into
            // ProjectSettingsFilePath.
            ScanConsoleRunner.Prepare(new[] { "-u", "http://h/", "--PROJECT-SETTINGS-FILE", "p.json", "--scan-target", "src", "--reports", "HTML|JSON", "--reports-folder", "out", "--report-type", "summary", "--incremental" });

            Assert.Equal(("p.json", "src", "HTML|JSON", "out"), (CommandParameters.ProjectSettingsFilePath, CommandParameters.ScanTarget, CommandParameters.Reports, CommandParameters.ReportsFolder));
            // "summary" maps to ReportType.Summary and also records that the user chose the report
            // type.
            Assert.True(CommandParameters.ReportTypeHasBeenSetByUser && CommandParameters.ReportType == ReportType.Summary);
            // --incremental also sets NeedRestoreSources.
            Assert.True(CommandParameters.Incremental && CommandParameters.NeedRestoreSources);
            // An unknown report type such as "pdf" throws ArgumentException instead of falling
            // back to a default.
            Assert.Throws<ArgumentException>(() => ScanConsoleRunner.Prepare(new[] { "--report-type", "pdf" }));
        }

        [Fact]
        public void ConnectionSettingsAreValidatedAndStoredBesideOtherKeys()
        {
            // Each call shows a rule: a missing URI and a relative one both fail as a bad URI, a
            // whitespace token fails as a bad token, and the last call passes without throwing.
            Assert.Throws<InvalidServerUriException>(() => ConfigurationHelper.ValidateConnectSettings(new ServerConnectSettings { AccessToken = "t" }));
            Assert.Throws<InvalidServerUriException>(() => ConfigurationHelper.ValidateConnectSettings(new ServerConnectSettings { EnterpriseApiUri = "relative/path", AccessToken = "t" }));
            Assert.Throws<InvalidAccessTokenException>(() => ConfigurationHelper.ValidateConnectSettings(new ServerConnectSettings { EnterpriseApiUri = "http://h/", AccessToken = "  " }));
            ConfigurationHelper.ValidateConnectSettings(new ServerConnectSettings { EnterpriseApiUri = "http://h/", AccessToken = "t" });

            // A new GUID folder keeps this file apart from any real user settings.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "appSettings.user.json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "{ \"Other\": { \"Keep\": 1 } }");
            // AccessToken is left null here, and the assert below shows it is not written, because
            // a property stored as JSON null would come back as a JValue, not as null.
            ConfigurationHelper.SetUserAppSettingValue("ServerConnectSettings", new ServerConnectSettings { EnterpriseApiUri = "http://h/" }, path);

            var json = JObject.Parse(File.ReadAllText(path));
            // The folder is deleted before the asserts, so a failing assert does not leave it
            // behind.
            Directory.Delete(Path.GetDirectoryName(path), true);
            // Keys that were already in the file survive the write.
            Assert.Equal(1, json["Other"]["Keep"].Value<int>());
            Assert.Equal("http://h/", json["ServerConnectSettings"]["EnterpriseApiUri"].Value<string>());
            Assert.Null(json["ServerConnectSettings"]["AccessToken"]);
        }

        [Fact]
        public void PoliciesParseOnlyFromValidJson()
        {
            // Text that is only whitespace gives null, not an empty list.
            Assert.Null(FlowProcessor.ParsePolicyRule("  "));
            Assert.Equal("a", FlowProcessor.ParsePolicyRule("[{\"Id\":\"a\",\"Rules\":[\"r\"]}]").Single().Id);
            // ThrowsAny accepts any JsonException subtype, such as the reader error that malformed
            // text raises.
            Assert.ThrowsAny<JsonException>(() => FlowProcessor.ParsePolicyRule("{ not json"));
        }

        [Fact]
        public void EachKnownErrorHasItsOwnFreeExitCode()
        {
            // In this order the five exceptions map to 2, 3, 4, 5 and 6.
            var codes = new Exception[]
            {
                new InvalidServerUriException(), new InvalidAccessTokenException(), new ProjectNotFoundException("p"),
                new InvalidPoliciesException("p"), new ScanRemovedException()
            }.Select(x => x.GetErrorExitCode()).ToArray();

            Assert.Equal(new[] { 2, 3, 4, 5, 6 }, codes);
            // An exception type with no mapping of its own falls back to 1000.
            Assert.Equal(1000, new InvalidOperationException().GetErrorExitCode());
        }
    }
}
