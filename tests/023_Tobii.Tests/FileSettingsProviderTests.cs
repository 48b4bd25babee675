using System;
using System.IO;
using Tobii.EyeX.Interaction.Settings.Framework;
using Xunit;

namespace Tobii.EyeX.Interaction.Settings.Tests
{
    public class FileSettingsProviderTests
    {
        private const string ShortcutKey = "GX.Pointers.SingleMonitorMouseWarp.Shortcut";
        private const string WheelTimeoutKey = "GX.Pointers.WheelTimeoutThreshold";

        /// <summary>
        /// Each step runs as its own program start: an application domain on the same config file
        /// (Mono reloads appSettings only in a new domain).
        /// </summary>
        [Fact]
        public void SynchronizedDefaultsAndASetValueAreReadBackAfterARestart()
        {
            var config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration />");
            try
            {
                var value = Guid.NewGuid().ToString("N");
                AppDomain.Unload(RunAsProgram(config, SynchronizeAndSet, value));
                var read = RunAsProgram(config, Read, null);

                Assert.Equal(value, read.GetData(ShortcutKey));
                Assert.Equal("700", read.GetData(WheelTimeoutKey));
                AppDomain.Unload(read);
            }
            finally
            {
                File.Delete(config);
            }
        }

        private static AppDomain RunAsProgram(string config, CrossAppDomainDelegate program, string value)
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = config;
            var domain = AppDomain.CreateDomain("program", null, setup);
            domain.SetData(ShortcutKey, value);
            domain.DoCallBack(program);
            return domain;
        }

        private static void SynchronizeAndSet()
        {
            FileSettingsProvider.SynchronizeSettingsWithConfigFile();
            new FileSettingsProvider().Set(ShortcutKey, (string)AppDomain.CurrentDomain.GetData(ShortcutKey));
        }

        private static void Read()
        {
            var provider = new FileSettingsProvider();
            AppDomain.CurrentDomain.SetData(ShortcutKey, provider.Get(ShortcutKey));
            AppDomain.CurrentDomain.SetData(WheelTimeoutKey, provider.Get(WheelTimeoutKey));
        }
    }
}
