using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CommandLine;
using Microsoft.Win32;
using Xunit;
using ZalreRia.EyeAssist.Bootstrapper.Arguments;
using ZalreRia.EyeAssist.Bootstrapper.Installation;
using ZalreRia.EyeAssist.Bootstrapper.Services;

namespace ZalreRia.EyeAssist.Bootstrapper.Tests
{
    /// <summary>
    /// The manifest is this project's App.config. The stand-in installers are scripts beside the
    /// bootstrapper assembly that append their name and arguments to calls.txt and exit with a
    /// given code; "msiexec" stands in for Windows Installer and is found on PATH.
    /// </summary>
    public class InstallationRunnerTests
    {
        private const string ProductCodeC = "{5D0B7A3E-1C2F-4E8A-9B6D-3F4E5A6B7C8D}";
        private const string UninstallKeyC = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + ProductCodeC;

        private static readonly string Folder = Path.GetDirectoryName(typeof(InstallationRunner).Assembly.Location);
        private static readonly string Calls = Path.Combine(Folder, "calls.txt");

        /// <summary>
        /// A silent run with --noupdatenotifier, without any page: the installers run in
        /// prerequisite order, the older installed C is uninstalled first and installed before D,
        /// which needs it, and D's failing exit code is recorded as an error.
        /// </summary>
        [Fact]
        public void SilentRun_InstallsInPrerequisiteOrder_UninstallingFirst_AndRecordsFailures()
        {
            var options = new CommandLineOptions();
            var parser = new Parser(settings =>
            {
                settings.IgnoreUnknownArguments = false;
                settings.CaseSensitive = false;
                settings.MutuallyExclusive = true;
            });
            Assert.True(parser.ParseArgumentsStrict(new[] { "--Silent", "--NoUpdateNotifier" }, options, () => { }));
            Assert.True(options.Silent);
            Assert.False(options.NoStart);
            Assert.Equal(-1, options.ConsoleProcessId);

            File.Delete(Calls);
            WriteStandIn("msiexec", "A", 0);
            File.WriteAllText(Path.Combine(Folder, "StandInA.msi"), "package A");
            WriteStandIn("StandInB.sh", "B", 0);
            WriteStandIn("StandInC.sh", "C", 0);
            WriteStandIn("StandInD.sh", "D", 3);
            WriteStandIn("StandInNotifier.sh", "Notifier", 0);
            Environment.SetEnvironmentVariable("PATH", Folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKeyC))
            {
                key.SetValue("DisplayName", "Stand-in C");
                key.SetValue("DisplayVersion", "1.0");
            }

            InstallationOptions.NoUpdate = options.NoUpdateNotifier;
            try
            {
                var runner = new InstallationRunner(new FileLogService(Path.Combine(Path.GetTempPath(), "BootstrapperTests.txt")));
                var completed = new ManualResetEventSlim();
                runner.InstallCompleted += (sender, args) => completed.Set();

                runner.StartInstallationProcess();

                Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
                var calls = File.ReadAllLines(Calls);
                Assert.Equal(5, calls.Length);
                Assert.Equal("A /i " + Path.Combine(Folder, "StandInA.msi") + " /l*v " + Path.Combine(Path.GetTempPath(), "Stand-in A_install.txt"), calls[0]);
                Assert.Equal("B install", calls[1]);
                Assert.Equal(("C uninstall " + ProductCodeC + " " + Path.Combine(Path.GetTempPath(), "Stand-in C_uninstall.txt")).ToLowerInvariant(), calls[2].ToLowerInvariant());
                Assert.Equal("C install", calls[3]);
                Assert.Equal("D install", calls[4]);
                var error = Assert.Single(runner.Errors);
                Assert.Equal(3, error.Key);
                Assert.Contains("Stand-in D", error.Value);
            }
            finally
            {
                InstallationOptions.NoUpdate = false;
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKeyC, false);
            }
        }

        /// <summary>
        /// B's installer is missing, so C and D cannot be ordered after it: the run ends
        /// incomplete, nothing is started and it is never reported as completed.
        /// </summary>
        [Fact]
        public void MissingPrerequisiteInstaller_EndsIncomplete_WithoutCompleting()
        {
            File.Delete(Calls);
            WriteStandIn("StandInC.sh", "C", 0);
            WriteStandIn("StandInD.sh", "D", 0);
            WriteStandIn("StandInNotifier.sh", "Notifier", 0);
            File.WriteAllText(Path.Combine(Folder, "StandInA.msi"), "package A");
            File.Delete(Path.Combine(Folder, "StandInB.sh"));

            var runner = new InstallationRunner(new FileLogService(Path.Combine(Path.GetTempPath(), "BootstrapperIncompleteTests.txt")));
            var events = new System.Collections.Generic.List<string>();
            runner.InstallerFileNotFound += (sender, args) => events.Add("NotFound " + args.FileElement.DisplayName);
            runner.InstallationIncomplete += (sender, args) => events.Add("Incomplete");
            runner.InstallCompleted += (sender, args) => events.Add("Completed");

            runner.StartInstallationProcess();

            Assert.Equal(new[] { "NotFound Stand-in B", "Incomplete" }, events);
            Assert.False(File.Exists(Calls));
        }

        private static void WriteStandIn(string fileName, string name, int exitCode)
        {
            var path = Path.Combine(Folder, fileName);
            File.WriteAllText(path, "#!/bin/sh\necho \"" + name + " $*\" >> \"" + Calls + "\"\nexit " + exitCode + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }
}
