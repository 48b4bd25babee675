using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Briteza.Access.Metrics.Tests
{
    public class AnalyticsTests
    {
        [Fact]
        public async Task AReportIsSentToSegmentAfterTheIdentifyWithTheUserAndThePublicIp()
        {
            // The test's App.config points Segment and the public-IP lookup at this listener.
            using (var listener = new LocalListener("http://127.0.0.1:48731/", new Dictionary<string, string> { { "/ip", "203.0.113.7\n" } }))
            {
                string userId;
                using (var analytics = new Analytics(segmentApiKey: "write-key", includeIpAddress: true))
                {
                    analytics.Initialize();
                    userId = analytics.User.Id;
                    await analytics.Report("Test Event", new Dictionary<string, object> { { "answer", 42 }, { "none", null } }, identify: true);
                }

                var batch = listener.Requests.Single(r => r.Path == "/v1/batch");
                Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("write-key:")), batch.Headers["Authorization"]);
                var messages = JObject.Parse(batch.Body)["batch"].ToList();
                Assert.Equal(new[] { "identify", "track" }, messages.Select(m => (string)m["type"]));
                var track = messages[1];
                Assert.Equal("Test Event", (string)track["event"]);
                Assert.Equal(userId, (string)track["userId"]);
                Assert.Equal(42, (int)track["properties"]["answer"]);
                Assert.Null(track["properties"]["none"]);
                Assert.Equal("203.0.113.7", (string)track["context"]["ip"]);
            }
        }

        [Fact]
        public async Task WithOnlyATelemetryConnectionStringTheSegmentOnlyCallsCanBeAwaited()
        {
            using (var analytics = new Analytics(appInsightsConnectionString: "InstrumentationKey=00000000-0000-0000-0000-000000000000;IngestionEndpoint=http://127.0.0.1:48731/"))
            {
                await analytics.Report("Test Event", new Dictionary<string, object> { { "answer", 42 } });
                await analytics.SetAlias("new-id");
            }
        }

        [Fact]
        public void DisposingWhileThePublicIpLookupIsStillRunningDoesNotThrow()
        {
            // A listener that takes the connection and never answers keeps the lookup waiting.
            var silent = new TcpListener(IPAddress.Loopback, 48731);
            silent.Start();
            try
            {
                var analytics = new Analytics(segmentApiKey: "write-key", includeIpAddress: true);
                analytics.Initialize();
                analytics.Dispose();
            }
            finally
            {
                silent.Stop();
            }
        }
    }
}
