using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Tobii.EyeX.Engine.Utils;
using Tobii.Experience.Logging.Abstractions;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// The logging level the engine picks at start from HKCU\SOFTWARE\Tobii_debug\ForceDebugMode.
    /// </summary>
    public class ForcedDebugLoggingTests
    {
        private class RecordingLoggerProvider : ILoggerProvider
        {
            public readonly List<string> Levels = new List<string>();
            public ILogger GetLogger(Type type) => new DebugLogger();
            public ILogger GetLogger(string name) => new DebugLogger();
            public void SetLoggingLevelDebug() => Levels.Add("DEBUG");
            public void SetLoggingLevelInfo() => Levels.Add("INFO");
        }

        [Fact]
        public void The_switch_sets_debug_or_info_and_an_unreadable_value_changes_nothing()
        {
            var provider = new RecordingLoggerProvider();
            LoggingService.Init(provider);
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Tobii_debug"))
                {
                    key.SetValue("ForceDebugMode", "TRUE");
                    new ForcedDebugLoggingHelper().Start();
                    key.SetValue("ForceDebugMode", "yes");
                    new ForcedDebugLoggingHelper().Start();
                    key.DeleteValue("ForceDebugMode");
                    new ForcedDebugLoggingHelper().Start();
                }

                Assert.Equal(new[] { "DEBUG", "INFO" }, provider.Levels);
            }
            finally
            {
                LoggingService.Init(null);
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Tobii_debug", false);
            }
        }
    }
}
