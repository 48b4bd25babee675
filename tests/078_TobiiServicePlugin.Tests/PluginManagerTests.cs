using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using Tobii.Experience.Logging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.Plugin.Interface;
using Tobii.Service.Plugins.Moonshot;
using Xunit;

namespace Tobii.Service.Plugin.Tests
{
    /// <summary>
    /// Exported like every plug-in, but in an assembly signed with another key than the service's.
    /// </summary>
    [Export(typeof(ITobiiServicePlugin))]
    public class ForeignPlugin : TobiiServicePlugin
    {
        public override string Name => "Foreign";

        protected override void DoRun()
        {
        }

        protected override void OnStop()
        {
        }

        public override void ReceiveMessage(ITobiiServiceMessage serviceMessage)
        {
        }
    }

    public class PluginManagerTests
    {
        private static string PluginFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "plugins-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var assembly in new[] { typeof(MoonshotPlugin).Assembly, typeof(ForeignPlugin).Assembly })
            {
                File.Copy(assembly.Location, Path.Combine(folder, Path.GetFileName(assembly.Location)));
            }
            return folder;
        }

        [Fact]
        public void OnlyPluginsSignedWithTheServiceKeyAreLoaded()
        {
            var folder = PluginFolder();

            var plugins = new FolderExtensionsProvider(folder).Plugins;

            Assert.IsType<MoonshotPlugin>(Assert.Single(plugins));
            Assert.IsType<MoonshotPlugin>(Assert.Single(new FolderPluginProvider(folder).Plugins));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TrackerRestartCommandReachesMoonshotThroughTheManager()
        {
            var folder = PluginFolder();
            var logs = new StoringLoggerFactory();
            LoggingService.Init(logs);
            try
            {
                var manager = new TobiiPluginManager(new FolderExtensionsProvider(folder), null);
                manager.Init(IntPtr.Zero);
                manager.SetupAllPlugins();
                manager.StartAllPlugins();

                manager.BroadcastMessage(TobiiServiceMessage.CreateMessage(MessageType.ScmControl, new ScmControlMessageBody { Control = 1 }));
                Assert.Empty(logs.GetStoringLoggerInstance().Errors);

                manager.BroadcastMessage(TobiiServiceMessage.CreateMessage(MessageType.ScmControl,
                    new ScmControlMessageBody { Control = (int)CustomCommands.MoonshotRestartTracker }));
                // The restart's first WMI call (BFn.DoBFn) fails here: there is no such WMI class
                // off the Moonshot machine, and Mono has no WMI at all.
                Assert.StartsWith("ERROR: MoonshotPlugin: Could not restart tracker: ", Assert.Single(logs.GetStoringLoggerInstance().Errors));

                manager.StopAllPlugins();
            }
            finally
            {
                LoggingService.Init(null);
                Directory.Delete(folder, true);
            }
        }
    }
}
