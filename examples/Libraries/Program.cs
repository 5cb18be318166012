using System;
using AI.Enterprise.IssueTracker.Entities;
using NLog;
using NLog.Config;
using NLog.Extended;
using NLog.Targets;
using Utilities.Common.FileSystemHelpers;

// Uses each library once on a small input and prints what came back.

// 004 Utilities: path helpers.
Console.WriteLine($"EnsureTrailingSlash(\"reports/html\") = {PathEx.EnsureTrailingSlash("reports/html")}");
Console.WriteLine($"WildcardToRegex(\"*.json|*.html\") = {PathEx.WildcardToRegex("*.json|*.html")}");

// 003 NLogExtended: a logger whose entries carry a property.
var config = new LoggingConfiguration();
config.AddRuleForAllLevels(new ConsoleTarget { Layout = "log: ${message} [job=${event-properties:item=job}]" });
LogManager.Configuration = config;
LogManager.GetLogger("example").Configure().SetProperty("job", "nightly").Done().Info("scan queued");

// 001 issue tracker: integration settings cloned with a new id.
var settings = new IssueTrackerIntegrationSettings(Guid.NewGuid()) { Project = "WEB", TicketType = "Bug" };
settings.Template.AddField(new FieldSettings((FieldName)"Labels", new[] { "security" }));
var clone = settings.Clone();
Console.WriteLine($"Clone: new id {clone.Id != settings.Id}, equal content {clone.Equals(settings)}, field {clone.Template[(FieldName)"Labels"].Name}");
LogManager.Shutdown();
