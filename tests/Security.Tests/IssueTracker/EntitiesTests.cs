/*
 * Checks that the issue-tracker entities survive JSON and MessagePack round trips, and that their
 * equality, hashing and cloning compare only the members the assertions expect. The RoundTrip
 * helpers write a value and read it back as a new object, so each test compares an original with
 * its copy. Field and Template build fixtures that the tests reuse. Each call returns a fresh
 * instance, so a test can change one fixture without touching another.
 */
using System;
using System.Linq;
using AI.Enterprise.IssueTracker;
using AI.Enterprise.IssueTracker.Entities;
using MessagePack;
using Messages.TrackerContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Security.Tests.IssueTracker.RoundTrip;

namespace Security.Tests.IssueTracker
{
    /// <summary>
    /// Each helper writes the value and reads it straight back, giving a copy produced by that
    /// serializer alone. Chaining Pack(Json(x)) pushes one value through both formats in turn.
    /// </summary>
    internal static class RoundTrip
    {
        internal static T Json<T>(T value) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));

        internal static T Pack<T>(T value) => MessagePackSerializer.Deserialize<T>(MessagePackSerializer.Serialize(value));
    }

    public class EntitiesTests
    {
        /// <summary>
        /// Every member gets a non-default value, so a member dropped by either serializer shows up
        /// as a changed value. Only the id and the name vary between calls, and the name defaults
        /// to "Summary".
        /// </summary>
        private static FieldInfo Field(string id, string name = "Summary") => new FieldInfo
        {
            Id = id, Name = (FieldName)name, FriendlyName = "Sum", Values = new[] { "a", "b" },
            Type = FieldType.Text, IsArray = true, IsRequired = true, IsCustom = true
        };

        /// <summary>
        /// Turns (name, values) pairs into FieldSettings in the given order, which lets the
        /// equality test build the same fields in a different order.
        /// </summary>
        private static TicketTemplate Template(params (string Name, string[] Values)[] fields) =>
            new TicketTemplate(fields.Select(f => new FieldSettings((FieldName)f.Name, f.Values.ToList())).ToArray());

        [Fact]
        public void EntitiesRoundTripThroughJsonAndMessagePackWithFieldNameAsAString()
        {
            var field = Field("f1");
            Assert.Equal("Summary", JObject.FromObject(field)["name"].Value<string>());
            // ToJson renders the packed bytes as JSON text. The assertion expects the second
            // comma-separated element to be the quoted name, so the packed layout puts the name
            // second and stores it as a plain string.
            Assert.Equal("Summary", MessagePackSerializer.ToJson(MessagePackSerializer.Serialize(field)).Split(',')[1].Trim('"'));
            foreach (var copy in new[] { Json(field), Pack(field) })
            {
                Assert.Equal(field, copy);
                Assert.Equal((FieldName)"Summary", copy.Name);
                Assert.Equal(new[] { "a", "b" }, copy.Values);
            }

            var template = Template(("Summary", new[] { "x" }), ("Labels", new[] { "y", "z" }));
            Assert.Equal(template, Json(template));
            Assert.Equal(template, Pack(template));

            var ticket = new Ticket(new[] { field }) { Key = "T-1", Project = "P", TicketType = "Bug" };
            foreach (var ticketCopy in new[] { Json(ticket), Pack(ticket) })
            {
                Assert.Equal(("T-1", "P", "Bug"), (ticketCopy.Key, ticketCopy.Project, ticketCopy.TicketType));
                Assert.Equal(field, ticketCopy[(FieldName)"Summary"]);
            }

            // The tracker goes through JSON first and MessagePack second, so its enum values must
            // survive both formats in sequence.
            var tracker = Pack(Json(new Tracker { Type = TrackerType.Jira, AuthType = new[] { AuthType.Token } }));
            Assert.Equal(TrackerType.Jira, tracker.Type);
            Assert.Equal(AuthType.Token, tracker.AuthType.Single());
            // The enum is written as its name under a lower-case "type" key, not as a number.
            Assert.Contains("\"type\":\"Jira\"", JsonConvert.SerializeObject(tracker));

            foreach (var option in new[] { Pack(new OptionValue("1", "One")), Json(new OptionValue("1", "One")) })
                Assert.Equal(("1", "One"), (option.Id, option.Name));
            Assert.Equal("High", Pack(Json(new PriorityType("p", "High"))).Name);
            Assert.Equal("Open", Pack(Json(new StatusType("s", "Open"))).Name);
            Assert.Equal("Bug", Pack(Json(new TicketType("Bug"))).Name);
            // A JSON null for the name still gives a Name whose ToString returns null, so reading
            // the property does not throw.
            Assert.Null(JsonConvert.DeserializeObject<FieldInfo>("{\"name\":null}").Name.ToString());
        }

        [Fact]
        public void EqualityAndHashesFollowTheirComments()
        {
            // FieldInfo: Name, FriendlyName, Values and IsRequired do not count.
            var other = Field("f1", "Other");
            // Values and IsRequired now differ from Field("f1") as well as the name, yet the two
            // stay equal and hash alike.
            other.Values = null;
            other.IsRequired = false;
            Assert.Equal(Field("f1"), other);
            Assert.Equal(Field("f1").GetHashCode(), other.GetHashCode());
            // Id comparison is case-sensitive, so "f1" and "F1" differ.
            Assert.NotEqual(Field("f1"), Field("F1"));
            // A null Id equals only another null Id.
            Assert.NotEqual(Field(null), Field("f1"));
            Assert.Equal(Field(null), Field(null));

            // TicketTemplate ignores field order; FieldSettings values keep theirs.
            var template = Template(("A", new[] { "1" }), ("B", new[] { "2", "3" }));
            var reordered = Template(("B", new[] { "2", "3" }), ("A", new[] { "1" }));
            Assert.Equal(template, reordered);
            Assert.Equal(template.GetHashCode(), reordered.GetHashCode());
            // The same fields with B's values reversed are unequal, and dropping B also breaks
            // equality.
            Assert.NotEqual(template, Template(("A", new[] { "1" }), ("B", new[] { "3", "2" })));
            Assert.NotEqual(template, Template(("A", new[] { "1" })));
            Assert.NotEqual(new FieldSettings((FieldName)"A"), new FieldSettings((FieldName)"B"));

            // IssueTrackerIntegrationSettings leaves Id out.
            var projectId = Guid.NewGuid();
            // The two settings share only the project id, the template and Project; their first
            // Guid differs.
            var settings = new IssueTrackerIntegrationSettings(Guid.NewGuid(), projectId, Template(("A", new[] { "1" }))) { Project = "P" };
            var same = new IssueTrackerIntegrationSettings(Guid.NewGuid(), projectId, Template(("A", new[] { "1" }))) { Project = "P" };
            Assert.Equal(settings, same);
            Assert.Equal(settings.GetHashCode(), same.GetHashCode());
            // Project comparison is case-sensitive.
            same.Project = "p";
            Assert.NotEqual(settings, same);
        }

        [Fact]
        public void CloneIsADeepCopyWithANewIdUnlessAsCopy()
        {
            var settings = new IssueTrackerIntegrationSettings(Guid.NewGuid(), Guid.NewGuid(), Template(("A", new[] { "1" })))
            {
                TriggerId = Guid.NewGuid(), ConnectionId = Guid.NewGuid(), Project = "P", TicketType = "Bug"
            };

            // Clone with no argument gets a new Id yet stays equal, because Id is outside
            // equality.
            var clone = settings.Clone();
            Assert.NotEqual(settings.Id, clone.Id);
            Assert.Equal(settings, clone);
            Assert.NotSame(settings.Template, clone.Template);
            // Adding a field to the cloned template must leave the original untouched, which shows
            // the template was copied rather than shared.
            clone.Template.AddField(new FieldSettings((FieldName)"B"));
            Assert.False(settings.Template.ContainsField((FieldName)"B"));

            // Passing true keeps the original Id.
            var copy = settings.Clone(true);
            Assert.Equal(settings.Id, copy.Id);
            Assert.Equal(settings, copy);
        }

        [Fact]
        public void SystemUserIsTheIntegrationItself()
        {
            // The system user's Id carries the "IssueTracker:" prefix, and its DisplayName
            // survives a JSON round trip.
            Assert.Equal("IssueTracker:Automatically", IssueTrackerSystem.UserAutomatically.Id);
            Assert.Equal("Automatically", Json(IssueTrackerSystem.UserAutomatically).DisplayName);
        }
    }
}
