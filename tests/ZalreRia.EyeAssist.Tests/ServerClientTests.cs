using System;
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

        private static ServerManager Connect(string name)
        {
            var manager = new ServerManager(new TestLog(), name, new SettingsCallback());
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!manager.IsConnected && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }

            Assert.True(manager.IsConnected);
            return manager;
        }

        private sealed class TestLog : ILog
        {
            public void Debug(string message)
            {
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
