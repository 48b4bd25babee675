using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Briteza.Bundle.Models;
using Briteza.Bundle.Models.CommandLine;
using Briteza.Bundle.Models.Configuration;
using Briteza.Bundle.Models.Installation;
using Briteza.Bundle.Models.Installation.EventArgs;
using Briteza.Bundle.Models.Installation.Steps;
using Briteza.Bundle.Models.Installation.Steps.Dummy;
using Briteza.Bundle.Models.Installation.Steps.FileExecution;
using Briteza.Bundle.Models.Installation.Steps.Unpack;
using Briteza.Bundle.Models.Logging;
using Xunit;

namespace Briteza.Bundle.Tests
{
    /// <summary>
    /// A silent installation of a made-up payload (a zip in the extracted resources folder).
    /// </summary>
    public class InstallationProcessTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "BundleTests_" + Guid.NewGuid().ToString("N"));
        private readonly string _destination;
        private readonly ILogger _logger = new ConsoleLogger();

        public InstallationProcessTests()
        {
            Config.Paths.BundleResourcesFolderPath = Path.Combine(_root, "resources");
            Config.Paths.BundleLogsFolderPath = Path.Combine(_root, "logs");
            Directory.CreateDirectory(Config.Paths.BundleResourcesFolderPath);
            _destination = Path.Combine(_root, "data");
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        [Fact]
        public void SilentInstall_RunsStepsInPhaseOrder()
        {
            WritePayload("bin/tool.txt");
            var process = new InstallationProcess(CommandLineArgumentsParser.Parse(new[] { "/silent" }), _logger);
            var finalizing = new DummyInstallationStep(_logger, InstallationPhase.Finalizing, 0);
            var unpack = Unpack();
            var preparing = new DummyInstallationStep(_logger, InstallationPhase.Preparing, 0);
            process.AddStep(finalizing);
            process.AddStep(unpack);
            process.AddStep(preparing);
            var completedSteps = new List<IInstallationStep>();
            process.StepCompleted += (s, e) => completedSteps.Add(e.Step);

            var result = Run(process);

            Assert.IsType<InstallationProcessCompletedEventArgs>(result);
            Assert.Equal(new IInstallationStep[] { preparing, unpack, finalizing }, completedSteps);
            Assert.True(File.Exists(Path.Combine(_destination, "bin", "tool.txt")));
        }

        [Theory]
        [InlineData(new[] { "/silent" }, false)]
        [InlineData(new[] { "-Silent", "--norollback" }, true)]
        public void FailingStep_RollsBackEarlierStepsAndGivesItsErrorCode(string[] args, bool unpackedFilesKept)
        {
            WritePayload("bin/tool.txt");
            var process = new InstallationProcess(CommandLineArgumentsParser.Parse(args), _logger);
            process.AddStep(Unpack());
            process.AddStep(new DummyInstallationStep(_logger, InstallationPhase.Finalizing, 0, ErrorCode.FileExecutionFailed, new[] { "setup.exe" }));

            var failed = Assert.IsType<InstallationProcessFailedEventArgs>(Run(process));

            Assert.Equal(ErrorCode.FileExecutionFailed, failed.ErrorCode);
            Assert.Equal(301, (int)failed.ErrorCode);
            Assert.Equal(unpackedFilesKept, File.Exists(Path.Combine(_destination, "bin", "tool.txt")));
        }

        [Fact]
        public void ZipEntryEscapingTheDestination_IsRefused()
        {
            WritePayload("../escaped.txt");
            var process = new InstallationProcess(CommandLineArgumentsParser.Parse(new[] { "/silent" }), _logger);
            process.AddStep(Unpack());

            var failed = Assert.IsType<InstallationProcessFailedEventArgs>(Run(process));

            Assert.Equal(ErrorCode.UnpackUnknown, failed.ErrorCode);
            Assert.False(File.Exists(Path.Combine(_root, "escaped.txt")));
        }

        [Fact]
        public void InstallerExitingWithAnError_FailsTheInstallation()
        {
            WriteInstaller(Path.Combine(Config.Paths.BundleResourcesFolderPath, "setup.exe"), 1603);
            var process = new InstallationProcess(CommandLineArgumentsParser.Parse(new[] { "/silent" }), _logger);
            process.AddStep(new FileExecutionInstallationStep(_logger));

            var failed = Assert.IsType<InstallationProcessFailedEventArgs>(Run(process));

            Assert.Equal(ErrorCode.FileExecutionFailed, failed.ErrorCode);
        }

        [Theory]
        [InlineData("tools/setup*.exe", null)]
        [InlineData(null, "tools/setup.exe")]
        public void ConfiguredInstaller_IsRun(string searchPattern, string path)
        {
            var installer = Path.Combine(Config.Paths.BundleResourcesFolderPath, "tools", "setup.exe");
            var ran = Path.Combine(_root, "ran.txt");
            WriteInstaller(installer, 0);
            var process = new InstallationProcess(CommandLineArgumentsParser.Parse(new[] { "/silent" }), _logger);
            process.AddStep(new FileExecutionInstallationStep(_logger, InstallationPhase.Installing, true, new ExecutableFile
            {
                FileNameSearchPattern = searchPattern,
                FilePath = path == null ? null : Path.Combine(Config.Paths.BundleResourcesFolderPath, path),
                Arguments = "\"" + ran + "\""
            }));

            Assert.IsType<InstallationProcessCompletedEventArgs>(Run(process));
            Assert.True(File.Exists(ran));
        }

        private UnpackInstallationStep Unpack()
        {
            return new UnpackInstallationStep(_logger, InstallationPhase.Installing, "*.zip", _destination, false);
        }

        private void WritePayload(string entryName)
        {
            using (var archive = ZipFile.Open(Path.Combine(Config.Paths.BundleResourcesFolderPath, "payload.zip"), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry(entryName).Open()))
            {
                writer.Write("payload");
            }
        }

        /// <summary>
        /// Builds an installer that writes the file named by its argument, if any, and exits with
        /// the given code.
        /// </summary>
        private static void WriteInstaller(string path, int exitCode)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var source = "class Setup { static int Main(string[] args) { if (args.Length > 0) System.IO.File.WriteAllText(args[0], \"ran\"); return " + exitCode + "; } }";
            using (var compiler = CodeDomProvider.CreateProvider("CSharp"))
            {
                var results = compiler.CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = path }, source);
                Assert.False(results.Errors.HasErrors);
            }
        }

        /// <summary>
        /// Starts the process and returns the event that ended it, as the application waits for it.
        /// </summary>
        private static System.EventArgs Run(IInstallationProcess process)
        {
            System.EventArgs end = null;
            var done = new ManualResetEventSlim();
            process.Completed += (s, e) => { end = e; done.Set(); };
            process.Failed += (s, e) => { end = e; done.Set(); };

            process.Start();

            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            return end;
        }
    }
}
