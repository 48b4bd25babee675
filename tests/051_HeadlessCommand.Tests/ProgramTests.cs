using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace HeadlessCommand.Tests
{
    /// <summary>Starts the built HeadlessCommand.exe with mono, as the service launcher starts it.</summary>
    public class ProgramTests : IDisposable
    {
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        private (int ExitCode, string Output) Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HeadlessCommand.exe");
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = _dir,
            };
            // Mono keeps the per-user registry under HOME (an empty one has no protocols registered)
            // and the machine registry under MONO_REGISTRY_PATH.
            startInfo.EnvironmentVariables["HOME"] = _dir;
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(_dir, "registry");
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        [Fact]
        public void MissingCommandIsReported()
        {
            var result = Run();
            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Missing command. First parameter should be any of 'copy_file'", result.Output);
        }

        [Fact]
        public void CopyFileCreatesTheDestinationFolderAndOverwrites()
        {
            var source = Path.Combine(_dir, "a.txt");
            var destination = Path.Combine(_dir, "sub", "b.txt");
            File.WriteAllText(source, "first");
            Run("copy_file", source, destination);
            Assert.Equal("first", File.ReadAllText(destination));

            File.WriteAllText(source, "second");
            Run("copy_file", source, destination);
            Assert.Equal("second", File.ReadAllText(destination));
        }

        [Fact]
        public void DeleteFileDeletesAnExistingFileAndSkipsAMissingOne()
        {
            var path = Path.Combine(_dir, "a.txt");
            File.WriteAllText(path, "x");
            Assert.Contains("Deletes file", Run("delete_file", path).Output);
            Assert.False(File.Exists(path));

            Assert.Contains("was skipped since it does not exist", Run("delete_file", path).Output);
        }

        [Fact]
        public void PreAddReferencePacksTheVersionIntoAQWord()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_dir, "registry"));
            Run("pre_add_reference", "{0D5A1A3E-0000-4000-8000-000000000001}", "1.2.3.4");

            using (var lmKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = lmKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\DeviceSetup\DeviceSoftware\{0D5A1A3E-0000-4000-8000-000000000001}"))
            {
                Assert.Equal(0x0001000200030004L, Convert.ToInt64(key.GetValue("Version")));
                Assert.Equal(RegistryValueKind.QWord, key.GetValueKind("Version"));
            }

            Assert.Contains("Failed to pre add AddSoftware reference", Run("pre_add_reference", "{x}", "1").Output);
        }

        [Theory]
        [InlineData("nocolon", "Could not deduct protocol")]
        [InlineData("notregistered:arg", "Could not find a registered protocol for notregistered.")]
        public void SendNotificationExitsWithOneWhenItCannotDispatch(string notification, string message)
        {
            var result = Run("send_notification", notification);
            Assert.Equal(1, result.ExitCode);
            Assert.Contains(message, result.Output);
        }

        [Theory]
        [InlineData("delete_service")]
        [InlineData("delete_runtime_service")]
        public void ServiceDeletionIsReportedAsFailedWhenServiceControlCannotRun(string command)
        {
            // Mono has no sc.exe: the start failure is caught and reported, and no cleanup follows.
            var result = Run(command, "TobiiNoSuchService");
            Assert.Equal(0, result.ExitCode);
            Assert.Contains("Windows service TobiiNoSuchService was not (", result.Output);
        }
    }
}
