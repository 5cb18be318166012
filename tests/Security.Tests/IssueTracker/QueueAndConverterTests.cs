/*
 * Checks that the connection queue messages keep their own Id and payload through MessagePack and
 * JSON. It also checks that a base-class JSON converter can read a concrete subclass when it
 * deserializes through a serializer built on BaseSpecifiedConcreteClassConverter. Shape, Circle
 * and ShapeConverter exist only to set up that converter case.
 */
using System;
using AI.Enterprise.IssueTracker.Entities;
using AI.Enterprise.IssueTracker.Queue;
using MessagePack;
using Messages.TrackerContracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static Security.Tests.IssueTracker.RoundTrip;

namespace Security.Tests.IssueTracker
{
    public class QueueAndConverterTests
    {
        [Fact]
        public void ConnectionMessagesKeepTheirIdAndPayload()
        {
            var settings = new ConnectionSettings { Id = Guid.NewGuid(), Type = TrackerType.YouTrack };
            var added = new IssueTrackerConnectionAddedMessage(settings);
            var changed = new IssueTrackerConnectionChangedMessage(settings);
            // The deleted message carries only the connection id, not the settings.
            var deleted = new IssueTrackerConnectionDeletedMessage(settings.Id);

            foreach (var copy in new[] { Pack(added), Json(added) })
                Assert.Equal((added.Id, settings.Id, TrackerType.YouTrack), (copy.Id, copy.Settings.Id, copy.Settings.Type));
            foreach (var copy in new[] { Pack(changed), Json(changed) })
                Assert.Equal((changed.Id, settings.Id), (copy.Id, copy.Settings.Id));
            foreach (var copy in new[] { Pack(deleted), Json(deleted) })
                Assert.Equal((deleted.Id, settings.Id), (copy.Id, copy.ConnectionId));
            // Each new message gets its own Id, so the round-trip checks above show the Id is
            // carried over, not made anew on reading.
            Assert.NotEqual(added.Id, new IssueTrackerConnectionAddedMessage(settings).Id);
        }

        [JsonConverter(typeof(ShapeConverter))]
        public abstract class Shape
        {
            public string Kind { get; set; }
        }

        public class Circle : Shape
        {
            public double Radius { get; set; }
        }

        // Picks the subclass by "Kind" and reads it through a serializer using the resolver; the
        // subclass inherits the converter attribute, so without the resolver this would recurse.
        private sealed class ShapeConverter : JsonConverter
        {
            /// <summary>
            /// Shared by every ReadJson call; its contract resolver is what keeps the inherited
            /// converter attribute from being applied again to Circle.
            /// </summary>
            private static readonly JsonSerializer Concrete = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new BaseSpecifiedConcreteClassConverter<Shape>()
            });

            public override bool CanConvert(Type objectType) => typeof(Shape).IsAssignableFrom(objectType);

            /// <summary>
            /// Because the converter cannot write, serialization falls back to default handling and
            /// WriteJson is never reached.
            /// </summary>
            public override bool CanWrite => false;

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var json = JObject.Load(reader);
                // A missing Kind makes the null-conditional yield null, so a missing or unknown
                // kind both end in the exception.
                var type = json["Kind"]?.Value<string>() == "circle" ? typeof(Circle) : throw new JsonSerializationException("unknown kind");
                // The JObject already holds the whole object, so ToObject reads from it and not
                // from the reader.
                return json.ToObject(type, Concrete);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
        }

        [Fact]
        public void ResolverLetsABaseConverterReadAConcreteSubclass()
        {
            var shape = JsonConvert.DeserializeObject<Shape>("{\"Kind\":\"circle\",\"Radius\":2.5}");

            Assert.Equal(2.5, Assert.IsType<Circle>(shape).Radius);
            // Asking for Circle directly also goes through ShapeConverter, since CanConvert
            // accepts any Shape subclass.
            Assert.Equal(2.5, JsonConvert.DeserializeObject<Circle>("{\"Kind\":\"circle\",\"Radius\":2.5}").Radius);
        }
    }
}
