/*
 * Tests the mobile service helpers: query-string parsing, data-contract serialization to a stream,
 * persistence to a named isolated-storage file, the tracer's shared log, and how the async relay
 * command reports a failed task. The assembly attribute turns off parallel test runs, so tests
 * that share the tracer's log or a storage file run one at a time.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Caltafen.uReset.Mobile.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Caltafen.Tests
{
    public class MobileServicesTests
    {
        /// <summary>
        /// The data members have private setters, so the round-trip test shows the serializer
        /// restores values without public setters.
        /// </summary>
        [DataContract]
        public class Stored
        {
            public Stored() { }

            public Stored(string url, Guid userId)
            {
                Url = url;
                UserId = userId;
            }

            [DataMember]
            public string Url { get; private set; }

            [DataMember]
            public Guid UserId { get; private set; }
        }

        [Fact]
        public void UrlParserReadsUnescapedValuesThatHoldSchemes()
        {
            // The stsUrl value holds an unescaped "://" and slashes and must come back whole;
            // userId "a%20b%26c" must decode to "a b&c", so the encoded "&" is not taken as a
            // separator.
            var query = UrlParser.GetQueryParameters("caltafenfingerprint://enroll?stsUrl=https://sts.test/uReset&userId=a%20b%26c&push=1");

            Assert.Equal("https://sts.test/uReset", query["stsUrl"]);
            Assert.Equal("a b&c", query["userId"]);
            Assert.Equal("1", query["push"]);
            // A URL with no "?" yields an empty collection, not an error.
            Assert.Empty(UrlParser.GetQueryParameters("caltafenauthenticator://enroll"));
        }

        [Fact]
        public void XmlObjectSerializerRoundTripsPrivateSetters()
        {
            var serializer = new Caltafen.uReset.Mobile.Services.XmlObjectSerializer();
            var stream = new MemoryStream();
            var userId = Guid.NewGuid();

            serializer.SerializeToStream(new Stored("https://sts.test", userId), stream);
            // Rewinds the stream, which the write left at its end, so the read starts at the first
            // byte.
            stream.Position = 0;
            var read = serializer.DeserializeFromStream<Stored>(stream);

            Assert.Equal("https://sts.test", read.Url);
            Assert.Equal(userId, read.UserId);
        }

        [Fact]
        public void IsolatedStoragePersisterSavesLoadsAndDeletes()
        {
            var persister = new IsolatedStoragePersister("PersisterTest.xml");
            // Deletes first, so a file left by an earlier run cannot make the first Load return
            // data.
            persister.Delete();
            Assert.Null(persister.Load<Stored>().Url);

            persister.Save(new Stored("https://sts.test", Guid.Empty));
            Assert.Equal("https://sts.test", persister.Load<Stored>().Url);

            persister.Delete();
            Assert.Null(persister.Load<Stored>().Url);
        }

        [Fact]
        public void TracerGivesNoticeWhenEmptyAndKeepsOrder()
        {
            // A new tracer starts the shared log afresh.
            var tracer = (Tracer)Activator.CreateInstance(typeof(Tracer), true);
            Assert.Equal("No messages has been logged", tracer.PrintLogMessages);

            tracer.LogMessage("first");
            tracer.LogMessage("second");

            // Reads the log through Instance rather than the local tracer, so lines logged through
            // the new tracer must appear there, each prefixed "CaltafenLog - ".
            var log = Tracer.Instance.PrintLogMessages;
            Assert.True(log.IndexOf("CaltafenLog - first", StringComparison.Ordinal) < log.IndexOf("CaltafenLog - second", StringComparison.Ordinal));
        }

        [Fact]
        public void AsyncRelayCommandLogsUnwrappedFailureInsteadOfThrowing()
        {
            // The task fails with an AggregateException that wraps an InvalidOperationException;
            // Execute must not throw, and the log must name the inner type and message.
            var command = new AsyncRelayCommand(() => Task.FromException(new AggregateException(new InvalidOperationException("inner failure"))));

            command.Execute(null);

            Assert.Contains("'System.InvalidOperationException':'inner failure'", Tracer.Instance.PrintLogMessages);
        }
    }
}
