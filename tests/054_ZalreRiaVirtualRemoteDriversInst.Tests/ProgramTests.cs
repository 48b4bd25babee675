using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace ZalreRia.VirtualRemote.DriversInstaller.Tests
{
    /// <summary>
    /// Starts the built installer with mono in a folder holding drivers/ with the two INF files and the
    /// DPInst stand-in under both tool names.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        private static readonly string[] DriverFiles = { "ftdibus.inf", "ftdiport.inf", "dpinst-amd64.exe", "dpinst-x86.exe" };
        private readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _tool = Environment.Is64BitOperatingSystem ? "dpinst-amd64.exe" : "dpinst-x86.exe";

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlink(string path);

        public ProgramTests()
        {
            var drivers = Directory.CreateDirectory(Path.Combine(_dir, "drivers")).FullName;
            File.WriteAllText(Path.Combine(drivers, "ftdibus.inf"), "[Version]\r\nSignature=\"$Windows NT$\"\nClass=USB\n");
            File.WriteAllText(Path.Combine(drivers, "ftdiport.inf"), "[Version]\nClass=Ports\n");
            var stub = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dpinst.exe");
            File.Copy(stub, Path.Combine(drivers, "dpinst-amd64.exe"));
            File.Copy(stub, Path.Combine(drivers, "dpinst-x86.exe"));
            // The program names its files as "drivers\<name>", which Mono 6 does not map to the folder
            // (MONO_IOMAP has no effect there): links under those names point at the files in drivers/.
            foreach (var name in DriverFiles)
            {
                Assert.Equal(0, symlink("drivers/" + name, Path.Combine(_dir, @"drivers\" + name)));
            }
        }

        public void Dispose() => Directory.Delete(_dir, true);

        private void Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZalreRia.VirtualRemote.DriversInstaller.exe");
            var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = _dir,
            };
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private string[] ToolCalls(string tool, int expected)
        {
            // Install does not wait for the tool, so its record may come a moment later.
            var record = Path.Combine(_dir, "drivers", tool + ".args.txt");
            for (var i = 0; i < 100 && expected > 0 && (!File.Exists(record) || File.ReadAllLines(record).Length < expected); i++)
            {
                Thread.Sleep(100);
            }

            return File.Exists(record) ? File.ReadAllLines(record) : new string[0];
        }

        [Fact]
        public void InstallMendsLineEndingsAndStartsTheToolForTheMachinesBitness()
        {
            Run("install", "SILENT");

            Assert.Equal("[Version]\r\nSignature=\"$Windows NT$\"\r\nClass=USB\r\n", File.ReadAllText(Path.Combine(_dir, "drivers", "ftdibus.inf")));
            Assert.Equal("[Version]\r\nClass=Ports\r\n", File.ReadAllText(Path.Combine(_dir, "drivers", "ftdiport.inf")));
            Assert.Equal(new[] { "/S" }, ToolCalls(_tool, 1));
            Assert.False(File.Exists(Path.Combine(_dir, "drivers", (Environment.Is64BitOperatingSystem ? "dpinst-x86.exe" : "dpinst-amd64.exe") + ".args.txt")));
        }

        [Fact]
        public void UninstallRemovesTheBusDriverThenThePortDriver()
        {
            Run("uninstall");

            Assert.Equal(new[]
            {
                "/U " + Path.Combine(_dir, @"drivers\ftdibus.inf"),
                "/U " + Path.Combine(_dir, @"drivers\ftdiport.inf"),
            }, ToolCalls(_tool, 2));
        }

        [Fact]
        public void UninstallDoesNothingWhenAnInfFileIsMissing()
        {
            Assert.Equal(0, unlink(Path.Combine(_dir, @"drivers\ftdiport.inf")));
            Run("uninstall", "silent");

            Assert.Empty(ToolCalls(_tool, 0));
        }
    }
}
