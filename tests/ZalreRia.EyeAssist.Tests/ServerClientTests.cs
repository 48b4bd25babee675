using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Xunit;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Client.Taskbar;
using ZalreRia.EyeAssist.Server;

namespace ZalreRia.EyeAssist.Tests
{
    /// <summary>
    /// The client layer against the server replacement, hosted in the test at the client's endpoint.
    /// </summary>
    public class ServerClientTests : IDisposable
    {
        private readonly string _settingsFile = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_settingsFile);
        }

        [Fact]
        public void ClientGetsAStoredSettingAndIsCalledBackWhenAnotherClientChangesIt()
        {
            File.WriteAllText(_settingsFile, "WindowsControlTaskbarSize=Medium");
            using (new EyeAssistServer(_settingsFile))
            using (var first = Connect("Windows Control"))
            using (var second = Connect("Windows Control Settings"))
            {
                var settings = new SettingsProvider(first);
                Assert.Equal(TaskbarSize.Medium, settings.WindowsControlTaskbarSize);

                var changed = new ManualResetEventSlim();
                TaskbarSize newSize = TaskbarSize.Small;
                settings.WindowsControlTaskbarSizeChanged += (sender, e) =>
                {
                    newSize = e.NewValue;
                    changed.Set();
                };

                new SettingsProvider(second).WindowsControlTaskbarSize = TaskbarSize.Large;

                Assert.True(changed.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal(TaskbarSize.Large, newSize);
                Assert.Equal(TaskbarSize.Large, settings.WindowsControlTaskbarSize);
            }
        }

        [Fact]
        public void ClientStartedBeforeTheServerConnectsOnceTheServerIsUp()
        {
            File.WriteAllText(_settingsFile, "WindowsControlTaskbarSize=Small");
            var log = new TestLog();
            using (var manager = new ServerManager(log, "Windows Control", new SettingsCallback()))
            {
                Thread.Sleep(1500);
                Assert.False(manager.IsConnected);
                // The test host swallows what a timer thread leaves unhandled; a program would end there.
                Assert.Contains(log.Debugs.ToArray(), message => message.StartsWith("No connection to the EyeAssist server yet"));

                using (new EyeAssistServer(_settingsFile))
                {
                    WaitUntilConnected(manager);
                    Assert.Equal(TaskbarSize.Small, new SettingsProvider(manager).WindowsControlTaskbarSize);
                }
            }
        }

        private static ServerManager Connect(string name)
        {
            var manager = new ServerManager(new TestLog(), name, new SettingsCallback());
            WaitUntilConnected(manager);
            return manager;
        }

        private static void WaitUntilConnected(ServerManager manager)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!manager.IsConnected && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }

            Assert.True(manager.IsConnected);
        }

        private sealed class TestLog : ILog
        {
            public ConcurrentQueue<string> Debugs { get; } = new ConcurrentQueue<string>();

            public void Debug(string message)
            {
                Debugs.Enqueue(message);
            }

            public void Info(string message)
            {
            }

            public void Warn(string message, Exception exception = null)
            {
            }

            public void Error(string message, Exception exception = null)
            {
            }
        }
    }
}
