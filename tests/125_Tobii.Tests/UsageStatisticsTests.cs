using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tobii.Statistics.Client.Common;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Common.Sessions;
using Tobii.Statistics.Client.Engine;
using Tobii.Statistics.Client.Filters;
using Tobii.Statistics.Client.Utils;
using Tobii.Statistics.Client.Utils.IO.Filesystem;
using Tobii.Statistics.Client.Utils.IO.Session;
using Tobii.Statistics.Client.Utils.Network;
using Tobii.Statistics.Client.Utils.Timer;
using Xunit;

namespace Tobii.Statistics.Client.Tests
{
    public class UsageStatisticsTests : IDisposable
    {
        private const string App = "TestApp";
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "stats-" + Guid.NewGuid().ToString("N"));
        private readonly ILogger _logger = new ConsoleLogger(LogLevel.WARNING);
        private readonly FolderStorage _storage;
        private readonly UserInformation _user;
        private readonly UploadServer _server = new UploadServer();

        public UsageStatisticsTests()
        {
            _storage = new FolderStorage(_dir, _logger);
            _user = new UserInformation(_storage, _logger);
        }

        public void Dispose()
        {
            _server.Dispose();
            // The client may still be closing its session file on its own thread.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private Configuration Config(SubmissionPolicy policy) => new Configuration
        {
            UploadURL = _server.Url,
            SubmissionPolicy = policy,
            EnableBaserateTracking = false
        };

        // The wiring of UsageStatistics.Create, with the stores in a temporary folder.
        private UsageStatistics Create(Configuration configuration, IStatisticsGuard guard, string trackerId = "")
        {
            return new UsageStatistics(configuration, new ApplicationInformation(App, 1002003), _logger, new GenericTimer(),
                _storage, new MachineInformation(_storage, _logger), _user, trackerId, new SessionIO(_user), new NetworkService(), guard);
        }

        private List<IFile> Sessions() => _storage.ListApplicationSessions(App).ToList();

        [Fact]
        public void Recording_with_consent_writes_a_session_that_reads_back()
        {
            using (var statistics = Create(Config(SubmissionPolicy.NoSubmission), new Guard(true), "TRACKER-1"))
                statistics.Record("feature.used", Level.GeneralStats, 42, "ok");

            var file = Assert.Single(Sessions());
            using (var session = new SessionIO(_user).ReadSession(file))
            {
                Assert.Equal(App, session.Header.App);
                var ids = session.Entries().Select(e => e.ID).ToList();
                Assert.Equal(new[] { "common.eyetracker.serialnumber", "common.app.started", "feature.used", "common.app.closed" }, ids);
                var used = session.Entries()[2];
                Assert.Equal(new[] { "42", "ok" }, used.Arguments.Select(a => a.ToString()));
                var serial = session.Entries()[0].Arguments.Single().ToString();
                Assert.NotEqual("TRACKER-1", serial);
                Assert.NotEqual("Not provided", serial);
            }
        }

        [Fact]
        public void Consent_given_again_records_the_tracker_id_set_last()
        {
            var guard = new Guard(true);
            using (var statistics = Create(Config(SubmissionPolicy.NoSubmission), guard, "TRACKER-1"))
            {
                statistics.TrackerId = "TRACKER-2";
                guard.Change(false);
                guard.Change(true);
            }

            var serials = Sessions().Select(file =>
            {
                using (var session = new SessionIO(_user).ReadSession(file))
                    return session.Entries().Last(e => e.ID == "common.eyetracker.serialnumber").Arguments.Single().ToString();
            }).ToList();
            Assert.Equal(2, serials.Count);
            Assert.Single(serials.Distinct());
        }

        [Fact]
        public void Without_consent_nothing_is_recorded_or_transmitted()
        {
            using (var statistics = Create(Config(SubmissionPolicy.ManualSubmission), new Guard(true)))
                statistics.Record("feature.used", Level.GeneralStats);
            var cached = Assert.Single(Sessions());

            using (var statistics = Create(Config(SubmissionPolicy.ManualSubmission), new Guard(false)))
            {
                statistics.Record("feature.used", Level.GeneralStats);
                statistics.ManualSubmit();
            }

            Assert.Empty(_server.Requests);
            Assert.Equal(cached.Name, Assert.Single(Sessions()).Name);
        }

        [Fact]
        public void Manual_submit_uploads_cached_sessions_to_the_configured_server()
        {
            using (var statistics = Create(Config(SubmissionPolicy.ManualSubmission), new Guard(true)))
                statistics.Record("feature.used", Level.GeneralStats, 7);
            var cached = Assert.Single(Sessions());

            using (var statistics = Create(Config(SubmissionPolicy.ManualSubmission), new Guard(true)))
                statistics.ManualSubmit();

            var offer = _server.Requests.First(r => r.Path == "/session/offer");
            Assert.Contains("\"numEntries\":4", offer.Body);
            var upload = _server.Requests.Single(r => r.Path == "/session/upload/json/gz");
            Assert.Contains("\"key\":\"feature.used\",\"args\":[\"7\"]", upload.Body);
            Assert.DoesNotContain(Sessions(), f => f.Name == cached.Name);
        }

        [Fact]
        public void Default_filter_chain_drops_disallowed_duplicate_and_trigger_entries()
        {
            var target = new DummyStatistics { RecordingLevel = Level.TobiiUsage };
            var written = new List<string>();
            target.OnRecord += (s, e) => written.Add(e.Entry.ID);
            var chain = DefaultFilterChains.LimitingBlackboxFilter(target, 60, 1, 3600, 3600,
                new[] { "gaze.sample" }, new[] { "error.trigger" });

            chain.Record("app.started", Level.GeneralStats);
            chain.Record("user.face", Level.Biometric);
            chain.Record("gaze.sample", Level.TobiiUsage, 1);
            chain.Record("gaze.sample", Level.TobiiUsage, 1);
            chain.Record("gaze.sample", Level.TobiiUsage, 2);
            chain.Record("error.trigger", Level.GeneralStats);

            Assert.Equal(new[] { "app.started", "gaze.sample", "gaze.sample",
                "meta.filter.storeevent.flush.start", "meta.filter.storeevent.flush.end" }, written);
        }

        private class Guard : IStatisticsGuard
        {
            public Guard(bool allowed) { CanRecordAndTransmitStatistics = allowed; }
            public bool CanRecordAndTransmitStatistics { get; private set; }
            public event EventHandler CanRecordAndTransmitStatisticsChanged;

            public void Change(bool allowed)
            {
                CanRecordAndTransmitStatistics = allowed;
                CanRecordAndTransmitStatisticsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        // Stands in for the statistics server: answers offers with Upload and everything else with Ok.
        private class UploadServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly List<(string Path, string Body)> Requests = new List<(string, string)>();
            public readonly string Url;

            public UploadServer()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); } catch (Exception) { return; }
                    var path = context.Request.Url.AbsolutePath;
                    var body = ReadBody(context.Request.InputStream, path.EndsWith("/gz"));
                    lock (Requests) Requests.Add((path, body));
                    var answer = path == "/session/offer" ? "{\"status\":\"Ok\",\"command\":\"Upload\"}" : "{\"status\":\"Ok\"}";
                    var bytes = Encoding.UTF8.GetBytes(answer);
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }

            private static string ReadBody(Stream input, bool gzip)
            {
                using (var stream = gzip ? new GZipStream(input, CompressionMode.Decompress) : input)
                using (var reader = new StreamReader(stream, Encoding.UTF8))
                    return reader.ReadToEnd();
            }

            public void Dispose() => _listener.Close();
        }
    }
}
