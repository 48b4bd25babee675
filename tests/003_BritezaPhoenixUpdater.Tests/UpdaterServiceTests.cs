using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Service;
using Briteza.Phoenix.Updater.Utilities;
using Microsoft.Win32;
using PhoenixUpdateServer;
using Xunit;

namespace Briteza.Phoenix.Updater.Tests
{
    /// <summary>
    /// The service as installed: an application folder with the application and its launcher, the
    /// registry values the installer writes, and the stand-in update server offering a package.
    /// A running application or launcher is a process of that name (a copy of sleep).
    /// </summary>
    public class UpdaterServiceTests : IDisposable
    {
        private const string ApplicationRegistryPath = @"Software\Tobii Peltemex\Computer Control";
        private const string UpdaterRegistryPath = @"Software\Tobii Peltemex\Computer Control Updater Service";
        private const string ArpRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\BritezaPhoenixUpdaterTests";
        private const string PackageRequest = "200 /files/phoenix/Phoenix/UpdatePackage.zip";

        private static readonly string Root = Path.Combine(Path.GetTempPath(), "Briteza.Phoenix.Updater.Tests");
        private static readonly string ApplicationFolder = Path.Combine(Root, "Application");
        private static readonly string Application = Path.Combine(ApplicationFolder, "Phoenix.exe");
        private static readonly string Launcher = Path.Combine(ApplicationFolder, "Launcher.exe");
        private static readonly string ServerFolder = Path.Combine(Root, "Server");

        private readonly TestLog _log = new TestLog();
        private readonly UpdateServer _server;
        private readonly ConcurrentBag<Process> _processes = new ConcurrentBag<Process>();

        public UpdaterServiceTests()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(ApplicationFolder);

            var port = FreePort();
            _server = new UpdateServer(ServerFolder, $"http://127.0.0.1:{port}/");
            _server.Start();

            using (var key = Registry.LocalMachine.CreateSubKey(ApplicationRegistryPath))
            {
                key.SetValue("ApplicationPath", Application);
                key.SetValue("LauncherPath", Launcher);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(UpdaterRegistryPath))
            {
                key.SetValue("UpdaterPath", Path.Combine(Root, "Updater", "Briteza.Phoenix.Updater.exe"));
                key.SetValue("ServerUrl", $"http://127.0.0.1:{port}/");
                key.DeleteValue("IsUpdateAvailable", false);
            }
            using (var key = Registry.LocalMachine.CreateSubKey(ArpRegistryPath))
            {
                key.SetValue("DisplayName", ProductType.InstalledName);
                key.SetValue("DisplayVersion", "1.0.0.0");
            }

            Directory.CreateDirectory(Paths.DownloadFolderPath);
            Directory.Delete(Paths.DownloadFolderPath, true);
        }

        public void Dispose()
        {
            foreach (var process in _processes.Where(p => !p.HasExited))
                process.Kill();
            _server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(ArpRegistryPath, false);
            Registry.LocalMachine.DeleteSubKeyTree(ApplicationRegistryPath, false);
            Registry.LocalMachine.DeleteSubKeyTree(UpdaterRegistryPath, false);
            foreach (var folder in new[] { Paths.ProgramDataPath, Root }.Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void Check_WithNewerVersion_DownloadsAndValidatesThePackage_AndFlagsTheUpdateWhileTheApplicationRuns()
        {
            Install("1.0.0.0");
            Offer("2.0.0.0");
            Run("Phoenix");
            Run("Launcher");

            StartService();
            WaitForLog("Launcher application updated successfully");

            Assert.Equal(new[] { PackageRequest }, _server.Requests.Where(r => r.Contains("/files/")));
            Assert.Equal(new Version(2, 0, 0, 0), AssemblyName.GetAssemblyName(Path.Combine(Paths.DownloadUpdatePackageFolderPath, "Phoenix.exe")).Version);
            Assert.Equal("True", UpdaterValue("IsUpdateAvailable"));
            Assert.Equal("False", UpdaterValue("IsUpdateInProgress"));
            Assert.Equal(new Version(1, 0, 0, 0), AssemblyName.GetAssemblyName(Application).Version);
            Assert.Equal("launcher 1.0.0.0", File.ReadAllText(Launcher));
        }

        [Fact]
        public void Commands201And202_OnceTheApplicationAndLauncherExit_InstallTheDownloadedUpdate()
        {
            Install("1.0.0.0");
            Offer("2.0.0.0");
            var application = Run("Phoenix");
            var launcher = Run("Launcher");
            var service = StartService();
            WaitForLog("Launcher application updated successfully");

            application.Kill();
            application.WaitForExit();
            service.Command(201);

            Assert.Equal(new Version(2, 0, 0, 0), AssemblyName.GetAssemblyName(Application).Version);
            Assert.Equal("data 2.0.0.0", File.ReadAllText(Path.Combine(ApplicationFolder, "data.txt")));
            Assert.Equal("launcher 1.0.0.0", File.ReadAllText(Launcher));
            Assert.Equal("2.0.0.0", Registry.LocalMachine.OpenSubKey(ArpRegistryPath).GetValue("DisplayVersion"));
            Assert.Equal("False", UpdaterValue("IsUpdateAvailable"));

            launcher.Kill();
            launcher.WaitForExit();
            service.Command(202);

            Assert.Equal("launcher 2.0.0.0", File.ReadAllText(Launcher));
        }

        [Fact]
        public void Check_WithTheInstalledVersion_FlagsNothing_AndDownloadsNothingOnceThePackageIsKept()
        {
            Install("1.0.0.0");
            Offer("1.0.0.0");

            StartService();
            WaitForLog("New update available");
            StartService();
            WaitForLog("New update available", 2);

            Assert.Single(_server.Requests, r => r.Contains("/files/"));
            Assert.Contains(_log.Messages, m => m.Contains("Skip: Application files are complete."));
            Assert.Equal("False", UpdaterValue("IsUpdateAvailable"));
            Assert.Equal("data 1.0.0.0", File.ReadAllText(Path.Combine(ApplicationFolder, "data.txt")));
        }

        [Fact]
        public void Check_WithClassifiersUnpackedByAnEarlierCheckButNotCopied_InstallsThem()
        {
            Install("1.0.0.0");
            var offer = Path.Combine(ServerFolder, "neural_classifiers", "yolov3-tiny");
            var classifiers = Path.Combine(Root, "Classifiers");
            Directory.CreateDirectory(classifiers);
            File.WriteAllText(Path.Combine(classifiers, "version.json"), "{\"Version\": \"2.0.0.0\"}");
            Directory.CreateDirectory(offer);
            ZipFile.CreateFromDirectory(classifiers, Path.Combine(offer, "NeuralClassifiers.zip"));
            File.WriteAllText(Path.Combine(offer, "version.txt"), "2.0.0.0");
            // An earlier check downloaded and unpacked them; copying them into the content folder failed.
            var unpacked = Path.Combine(Paths.DownloadContentFolderPath, "Neural Classifiers");
            Directory.CreateDirectory(unpacked);
            File.Copy(Path.Combine(classifiers, "version.json"), Path.Combine(unpacked, "version.json"));

            StartService();
            WaitForLog("New update available");

            Assert.Equal("{\"Version\": \"2.0.0.0\"}", File.ReadAllText(Path.Combine(Paths.ContentNeuralClassifiersFolderPath, "version.json")));
            WaitForLog("Launcher application update");
        }

        private static void Install(string version)
        {
            WriteApplication(ApplicationFolder, version);
        }

        private static void Offer(string version)
        {
            var offer = Path.Combine(ServerFolder, "phoenix", "Phoenix");
            var content = Path.Combine(Root, "Package");
            WriteApplication(content, version);
            Directory.CreateDirectory(offer);
            ZipFile.CreateFromDirectory(content, Path.Combine(offer, "UpdatePackage.zip"));
            File.WriteAllText(Path.Combine(offer, "version.txt"), version);
        }

        private static void WriteApplication(string folder, string version)
        {
            Directory.CreateDirectory(folder);
            var name = new AssemblyName("Phoenix") { Version = new Version(version) };
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, folder);
            assembly.DefineDynamicModule("Phoenix.exe", "Phoenix.exe");
            assembly.Save("Phoenix.exe");
            File.WriteAllText(Path.Combine(folder, "Launcher.exe"), $"launcher {version}");
            File.WriteAllText(Path.Combine(folder, "data.txt"), $"data {version}");
        }

        private Process Run(string name)
        {
            var program = Path.Combine(Root, "Processes", name);
            Directory.CreateDirectory(Path.GetDirectoryName(program));
            File.Copy("/bin/sleep", program, true);
            var process = Process.Start(program, "60");
            _processes.Add(process);
            return process;
        }

        private TestService StartService()
        {
            var service = new TestService(_log);
            service.Start();
            return service;
        }

        private void WaitForLog(string text, int count = 1)
        {
            for (var i = 0; i < 300 && _log.Messages.Count(m => m.Contains(text)) < count; i++)
                Thread.Sleep(100);
            Assert.Equal(count, _log.Messages.Count(m => m.Contains(text)));
            for (var i = 0; i < 50 && UpdaterValue("IsUpdateInProgress") == "True"; i++)
                Thread.Sleep(100);
        }

        private static string UpdaterValue(string name)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(UpdaterRegistryPath))
                return key.GetValue(name) as string;
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private class TestService : UpdaterService
        {
            public TestService(ILog log) : base(log) { }

            public void Start() => OnStart(new string[0]);

            public void Command(int command) => OnCustomCommand(command);
        }

        private class TestLog : ILog
        {
            public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

            public void Trace(string message) => Messages.Enqueue(message);
            public void Debug(string message) => Messages.Enqueue(message);
            public void Info(string message) => Messages.Enqueue(message);
            public void Warn(string message, Exception ex = null) => Messages.Enqueue(message + ex);
            public void Error(string message, Exception ex = null) => Messages.Enqueue(message + ex);
            public void Fatal(string message, Exception ex = null) => Messages.Enqueue(message + ex);
        }
    }
}
