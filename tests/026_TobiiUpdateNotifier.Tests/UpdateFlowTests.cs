using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;
using CxPopupUpdateServer;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.SerialNumberProviders;
using Tobii.Cx.Popup.Common.ServiceBase;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.Cx.Popup.Server.Data.DomainModel;
using Tobii.Licensing;
using Tobii.UpdateNotifier.UpdateProcess;
using Xunit;
using Version = System.Version;

namespace Tobii.UpdateNotifier.Tests
{
    /// <summary>
    /// An I-Series device (its serial set as the notifier's dummy serial number) with Communicator
    /// 5.0 installed, and the stand-in update server offering Communicator 5.1 and a tool whose
    /// newest version needs a licence. The server's address is the one in the common library's
    /// configuration file.
    /// </summary>
    public sealed class UpdateServerFixture : IDisposable
    {
        public const string Serial = "TDG13-00042";
        public const string CommunicatorProductCode = "{0B6C1D7E-9D07-4C2B-9C55-2F1D3A1B5E01}";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + CommunicatorProductCode;

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "Tobii.UpdateNotifier.Tests");

        public UpdateServerFixture()
        {
            Directory.CreateDirectory(Root);
            Installer = Path.Combine(Root, "Communicator-5.1.exe");
            File.WriteAllText(Installer, "installer of Communicator 5.1");

            var port = FreePort();
            var config = typeof(ServiceClientBase<>).Assembly.Location + ".config";
            File.WriteAllText(config, File.ReadAllText(config).Replace("http://127.0.0.1:8733/", $"http://127.0.0.1:{port}/"));

            var catalogue = Path.Combine(Root, "catalogue.xml");
            File.WriteAllText(catalogue, $@"<catalogue netMinimum=""4.0"" netMaximum=""4.8"">
  <product code=""TDG13"">
    <software name=""Communicator"" productCode=""{CommunicatorProductCode}"">
      <version number=""5.0.0.0"" file=""file:///nowhere/Communicator-5.0.exe"" installCommand=""{{0}}"" installArgument=""/quiet"" />
      <version number=""5.1.0.0"" file=""{new Uri(Installer)}"" md5=""{Md5(Installer)}"" installCommand=""{{0}}"" installArgument=""/quiet"" />
    </software>
    <software name=""Licensed Tool"">
      <version number=""1.5.0.0"" file=""file:///nowhere/Tool-1.5.exe"" installCommand=""{{0}}"" installArgument="""" />
      <version number=""2.0.0.0"" file=""file:///nowhere/Tool-2.0.exe"" installCommand=""{{0}}"" installArgument="""" licensingInformation=""{LicenceDefinition()}"" />
    </software>
  </product>
</catalogue>");
            Server = new UpdateServer(Catalogue.Load(catalogue), $"http://127.0.0.1:{port}/");
            Server.Start();

            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + new ISeriesNameProvider().RegistrySubKeyUpdateNotifier, "UseDummySerialNumber", "True");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + new ISeriesNameProvider().RegistrySubKeyUpdateNotifier, "DummySerialNumber", Serial);
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "Communicator");
                key.SetValue("DisplayVersion", "5.0.0.0");
            }
        }

        public UpdateServer Server { get; }

        public string Installer { get; }

        public void Dispose()
        {
            Server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(new ISeriesNameProvider().RegistrySubKeyUpdateNotifier, false);
            Directory.Delete(Root, true);
        }

        private static string LicenceDefinition()
        {
            var blob = new LicenseBlob(7, "Licensed Tool", null, null, null, "2.0", null, false, StorageStrategy.QlmRegistry);
            var text = new StringWriter();
            new XmlSerializer(typeof(LicenseBlob)).Serialize(text, blob);
            return System.Security.SecurityElement.Escape(text.ToString());
        }

        private static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(file))).Replace("-", string.Empty);
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public class UpdateFlowTests : IClassFixture<UpdateServerFixture>, IDisposable
    {
        private readonly UpdateServerFixture _fixture;
        private readonly INameProvider _nameProvider = new ISeriesNameProvider();
        private readonly AutomaticUpdateProcess _process;

        public UpdateFlowTests(UpdateServerFixture fixture)
        {
            _fixture = fixture;
            _process = new AutomaticUpdateProcess(_nameProvider, new ISeriesSerialNumberProvider());
        }

        public void Dispose()
        {
            _process.Close();
            var appData = PathsAndConstants.GetAppDataFolder(_nameProvider.UpdateNotifierProductName);
            Directory.Delete(appData, true);
        }

        [Fact]
        public void UpdatesForTheDevicesSerialAreOffered_ALicensedVersionOnlyWithALicence()
        {
            var available = _process.RetrieveAvailableSoftware();

            Assert.False(_process.ConnectionError);
            var communicator = available["Communicator"];
            Assert.Equal(new Version(5, 0, 0, 0), communicator.CurrentVersion.FullVersion);
            Assert.Equal(new Version(5, 1, 0, 0), communicator.RecommendedVersion.FullVersion);
            Assert.Equal(UpdateServerFixture.CommunicatorProductCode, communicator.ProductCode, ignoreCase: true);
            // The licence library refuses every key, so the version needing one is not offered.
            Assert.Equal(new Version(1, 5, 0, 0), available["Licensed Tool"].RecommendedVersion.FullVersion);
            Assert.Contains(_fixture.Server.LogItems, item => item.UnitSerialNumber == UpdateServerFixture.Serial && item.Text.Contains("found 2 new updates"));
        }

        [Fact]
        public void NoUpdateForADeviceTheServerHasNothingFor_EndsDoneWithoutDownloads()
        {
            var available = _process.RetrieveAvailableSoftware("GENPC");

            Assert.Empty(available);
            Assert.False(_process.ConnectionError);
            _process.Done();
            Assert.Equal(UpdateProcessState.Done, _process.State);
            Assert.True(_process.LoadStateFile().IsEmpty);
            Assert.Empty(_process.DownloadManager.DownloadedSoftware);
        }

        [Fact]
        public void TheOfferedInstallerIsDownloadedAndPassesItsChecksum()
        {
            var communicator = _process.RetrieveAvailableSoftware()["Communicator"];
            var completed = new ManualResetEventSlim();
            _process.DownloadManager.AllDownloadsComplete += (s, e) => completed.Set();

            _process.DownloadManager.Download(new[] { communicator });

            Assert.True(completed.Wait(TimeSpan.FromSeconds(30)));
            Assert.Equal(new[] { communicator }, _process.DownloadManager.DownloadedSoftware);
            Assert.StartsWith(PathsAndConstants.GetUpdateNotifierDownloadFolder(communicator, true, _nameProvider.UpdateNotifierProductName), communicator.TempFilePath);
            Assert.True(new Md5Validation().ValidateSoftware(communicator));

            File.AppendAllText(communicator.TempFilePath, "tampered");
            Assert.False(new Md5Validation().ValidateSoftware(communicator));
        }

        [Fact]
        public void TheQueuedInstallsSurviveARestart()
        {
            var communicator = _process.RetrieveAvailableSoftware()["Communicator"];
            communicator.TempFilePath = _fixture.Installer;
            var state = new State { QueuedInstallSteps = new StateList<Software> { communicator } };
            new StateManager().Save(Path.Combine(PathsAndConstants.GetAppDataFolder(_nameProvider.UpdateNotifierProductName), PathsAndConstants.UpdateNotifierStateFile), state);

            var restored = new AutomaticUpdateProcess(_nameProvider, new ISeriesSerialNumberProvider()).LoadStateFile();

            Assert.False(restored.IsEmpty);
            Software queued = restored.QueuedInstallSteps.Single();
            Assert.Equal("Communicator", queued.Name);
            Assert.Equal(new Version(5, 1, 0, 0), queued.RecommendedVersion.FullVersion);
            Assert.Equal(_fixture.Installer, queued.TempFilePath);
        }

        [Fact]
        public void DoneAfterAConnectionError_KeepsTheQueuedInstalls()
        {
            var communicator = _process.RetrieveAvailableSoftware()["Communicator"];
            communicator.TempFilePath = _fixture.Installer;
            var state = new State { QueuedInstallSteps = new StateList<Software> { communicator } };
            new StateManager().Save(Path.Combine(PathsAndConstants.GetAppDataFolder(_nameProvider.UpdateNotifierProductName), PathsAndConstants.UpdateNotifierStateFile), state);

            // The search could not reach the server, and found nothing to offer.
            _process.ConnectionError = true;
            _process.Done();

            Assert.Equal(UpdateProcessState.Done, _process.State);
            Software queued = _process.LoadStateFile().QueuedInstallSteps.Single();
            Assert.Equal("Communicator", queued.Name);
        }

        [Fact]
        public void ASelfUpdateFromAMissingFile_EndsWithAnError()
        {
            var update = new SelfUpdatingProcess(Path.Combine(UpdateServerFixture.Root, "missing.dll"), null, UpdateServerFixture.Root);
            var finished = new ManualResetEventSlim();
            update.ProcessFinished += (s, e) => finished.Set();

            update.Start();

            Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(update.HasError);
        }
    }
}
