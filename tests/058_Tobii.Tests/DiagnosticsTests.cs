using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Interop;
using Tobii.EyeX.Diagnostics.Logging;
using Tobii.EyeX.Diagnostics.ViewModels;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Xunit;
using Environment = Tobii.EyeX.Client.Environment;

namespace Tobii.EyeX.Diagnostics.Tests
{
    public class DiagnosticsTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "diagnostics-tests-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private string WriteFile(string relativePath, string content)
        {
            var path = Path.Combine(_root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void The_data_collector_packages_each_category_with_its_report()
        {
            WriteFile("tetserver/server.log", "server log");
            WriteFile("tetserver/settings.xml", "not a log");
            WriteFile("images/EyeImages.dat", "images");
            var collector = new DiagnosticDataCollector(Path.Combine(_root, "out"), new List<IDataCollector>
            {
                new FolderCollector("Tetserver", Path.Combine(_root, "tetserver"), false, new[] { "*.log" }),
            });
            collector.AddCollector(new EyeTrackerImageDataCollector("EyeData", Path.Combine(_root, "images")));

            var package = collector.CreatePackage();

            using (var zip = ZipFile.OpenRead(package))
            {
                Assert.Equal(new[] { "EyeData/EyeImages.dat", "REPORT.TXT", "Tetserver/server.log" },
                    zip.Entries.Select(e => e.FullName.Replace('\\', '/')).OrderBy(n => n, StringComparer.Ordinal));
            }
            // Only the package stays in the output folder.
            Assert.Equal(new[] { package }, Directory.GetFileSystemEntries(Path.Combine(_root, "out")));
        }

        [Fact]
        public void A_package_that_cannot_be_zipped_fails_and_keeps_the_collected_files()
        {
            WriteFile("tetserver/server.log", "server log");
            var collector = new DiagnosticDataCollector(Path.Combine(_root, "out"), new List<IDataCollector>
            {
                new FolderCollector("Tetserver", Path.Combine(_root, "tetserver"), false, new[] { "*.log" }),
            });
            // A package is named by the second it is made in: a second one made in that second
            // finds its zip taken.
            while (DateTime.Now.Millisecond > 500) Thread.Sleep(10);
            var package = collector.CreatePackage();

            Assert.Throws<IOException>(() => collector.CreatePackage());
            Assert.True(File.Exists(Path.Combine(Path.ChangeExtension(package, null), "Tetserver", "server.log")));
        }

        [Fact]
        public void A_count_limited_folder_collector_keeps_the_newest_files()
        {
            WriteFile("gamehub/a.log", "new");
            File.SetLastWriteTimeUtc(WriteFile("gamehub/b.log", "old"), DateTime.UtcNow.AddDays(-1));
            var output = Path.Combine(_root, "out");

            new FolderCollector("Tobii GameHub", Path.Combine(_root, "gamehub"), false, new[] { "*.*" }, 1).Harvest(output);

            Assert.Equal(new[] { Path.Combine(output, "a.log") }, Directory.GetFiles(output));
        }

        private class NoStatistics : IStatisticsRecorder
        {
            public void Record(string key, params object[] arguments) { }
            public void RecordOncePerSession(string key, params object[] arguments) { }
            public void Init(string applicationName, IStatisticsDatabasePath defaultDatabasePath, string path = "") { }
            public void Upload() { }
            public void SetTrackerId(string serialNumber) { }
            public void Dispose() { }
        }

        [Fact]
        public void The_wizard_leads_from_the_problem_screen_to_the_eye_tracking_test()
        {
            var launched = new List<ConfigurationTool>();
            Action<ConfigurationTool> record = tool => { lock (launched) launched.Add(tool); };
            Engine.ConfigurationToolLaunched += record;
            try
            {
                using (Environment.Initialize())
                using (var context = new Context(false))
                {
                    context.EnableConnection();
                    var deviceStatus = new EngineStateObserver<EyeTrackingDeviceStatus>(context, StatePaths.EyeTrackingState);
                    var wizard = new DiagnosticViewModel(context, deviceStatus, new NoStatistics(), FlowType.Troubleshoot);
                    Assert.True(wizard.FirstScreenContext.Active);

                    wizard.FirstScreenContext.AccuracyAndPrecisionCommand.Execute(null);
                    wizard.LaunchTestEyeTracking();

                    Assert.False(wizard.FirstScreenContext.Active);
                    Assert.True(wizard.AccuracyAndPrecisionContext.Active);
                    Assert.Equal(ConfigurationTool.TestEyeTracking, Assert.Single(launched));
                }
            }
            finally
            {
                Engine.ConfigurationToolLaunched -= record;
            }
        }
    }
}
