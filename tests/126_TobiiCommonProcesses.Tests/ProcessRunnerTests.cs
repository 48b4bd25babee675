using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tobii.Tech.NETCommon.Processes.Tests
{
    public class ProcessRunnerTests
    {
        [Fact]
        public void RestartsTheProcessAfterItExitsAndStopsItOnRequest()
        {
            var dir = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var starts = Path.Combine(dir, "starts.txt");
            var script = Path.Combine(dir, "child.sh");
            // The first run exits at once; the second one stays.
            File.WriteAllText(script, $"echo $$ >> '{starts}'\n[ $(wc -l < '{starts}') -ge 2 ] && exec sleep 60\nexit 3\n");
            var log = new LogDelegate(m => { });
            var runner = new ProcessRunner(
                new ProcessRunnerArgs("Child", "child-" + Guid.NewGuid(), () => "/bin/sh " + script) { PollInterval = 100 },
                Guid.NewGuid(), log, log, log);

            runner.Start();
            WaitUntil(() => StartedPids(starts).Length == 2, 15);
            var pids = StartedPids(starts);
            Assert.Equal(2, pids.Length);
            Assert.False(IsAlive(pids[0]));
            Assert.True(IsAlive(pids[1]));

            runner.StopAsync().Wait();
            Assert.False(runner.IsRunning);
            // Kill does not wait for the process to go.
            Assert.True(WaitUntil(() => !IsAlive(pids[1]), 2));
            Thread.Sleep(1500);
            Assert.Equal(2, StartedPids(starts).Length);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void StartsNothingWhileAnInstallationHoldsTheGlobalMutex()
        {
            var dir = Path.Combine(Path.GetTempPath(), "runner-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var starts = Path.Combine(dir, "starts.txt");
            var script = Path.Combine(dir, "child.sh");
            File.WriteAllText(script, $"echo $$ >> '{starts}'\nexec sleep 60\n");
            var installationMutex = Guid.NewGuid();
            var log = new LogDelegate(m => { });
            var runner = new ProcessRunner(
                new ProcessRunnerArgs("Child", "child-" + Guid.NewGuid(), () => "/bin/sh " + script) { PollInterval = 100 },
                installationMutex, log, log, log);

            using (var installer = new Mutex(true, $"Global\\{{{installationMutex}}}"))
            {
                runner.Start();
                Thread.Sleep(1000);
                Assert.Empty(StartedPids(starts));
                installer.ReleaseMutex();
            }

            WaitUntil(() => StartedPids(starts).Length > 0, 5);
            Assert.Single(StartedPids(starts));
            runner.StopAsync().Wait();
            Directory.Delete(dir, true);
        }

        private static bool WaitUntil(Func<bool> condition, int seconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        private static int[] StartedPids(string file)
        {
            return File.Exists(file) ? File.ReadAllLines(file).Where(l => l.Length > 0).Select(int.Parse).ToArray() : new int[0];
        }

        private static bool IsAlive(int pid)
        {
            try
            {
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
