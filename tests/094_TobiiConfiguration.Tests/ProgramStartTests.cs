using System;
using System.IO;
using System.Threading;
using Autofac;
using Tobii.Configuration.Common.Utils;
using Tobii.Configuration.Contract;
using Xunit;

namespace Tobii.Configuration.Tests
{
    /// <summary>
    /// The program's start (App.OnStartup without its WPF application): the container of its own
    /// Bootstrapper, whose stream engine probes the tracker's extended capabilities, on the
    /// simulated tracker and without a licence key. The runner keeps the test host's entry
    /// assembly (xunit.runner.json), where the licence key provider looks as in the program.
    /// </summary>
    public class ProgramStartTests
    {
        [Fact]
        public void CalibrateEndsWithTheResultOfItsFlow()
        {
            var store = Path.Combine(Path.GetTempPath(), "configuration-start-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", store);
            var exitCode = Environment.ExitCode;
            try
            {
                Assert.True(ApplicationConfiguration.TryParse(new[] { "-C" }, out var configuration));
                using (var container = Bootstrapper.CreateContainer(new SimpleInvoker()))
                using (var closed = new ManualResetEventSlim())
                {
                    var mainModel = container.Resolve<MainModel>();
                    mainModel.Close += (sender, args) => closed.Set();
                    mainModel.Run(configuration);

                    // Without a key the tracker's device information is refused (and here the
                    // flow's WPF view models cannot load either): the calibration ends Failed.
                    Assert.True(closed.Wait(TimeSpan.FromSeconds(20)));
                    Assert.Equal((int)ConfigurationResult.Failed, Environment.ExitCode);
                }
            }
            finally
            {
                Environment.ExitCode = exitCode;
                if (Directory.Exists(store)) Directory.Delete(store, true);
            }
        }
    }
}
