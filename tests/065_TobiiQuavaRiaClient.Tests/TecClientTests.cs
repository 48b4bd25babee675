using System;
using System.Configuration;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Tobii.QuavaRia.Client.Interaction;
using Tobii.QuavaRia.Client.Services;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Logging;
using Tobii.QuavaRia.Server;
using Tobii.StreamEngine;
using Tobii.StreamEngine.Simulation;
using Xunit;

namespace Tobii.QuavaRia.Client.Tests
{
    /// <summary>
    /// The client against the server replacement, over the WCF endpoint of the client configuration. TecClient.Init
    /// itself cannot run here (it starts the WPF region helpers), so each client is joined as Init joins it:
    /// registered through its WCF client, with the interaction manager and the managers built on them.
    /// </summary>
    public class TecClientTests
    {
        [Fact]
        public void RegisteredClientReceivesTheTrackersGazeInDesktopPixels()
        {
            using (new EyeControlServer(PathsAndConstants.ClientAppConfig, new Size(1000, 500)))
            using (var client = new Client("Gaze client"))
            {
                Gaze.Init(client.InteractionManager, client.Service);
                try
                {
                    GazeDataEventArgs received = null;
                    var arrived = new ManualResetEventSlim();
                    Gaze.GazeData += (sender, e) =>
                    {
                        received = e;
                        arrived.Set();
                    };

                    SimulatedEyeTracker.Feed(new tobii_gaze_point_t { validity = tobii_validity_t.TOBII_VALIDITY_VALID, position = new TobiiVector2 { x = 0.5f, y = 0.25f } });

                    Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
                    Assert.Equal(500, received.X, 3);
                    Assert.Equal(125, received.Y, 3);
                }
                finally
                {
                    Gaze.Close();
                }
            }
        }

        [Fact]
        public void ClientSettingsAndPropertyStoreComeBackAsStored()
        {
            using (new EyeControlServer(PathsAndConstants.ClientAppConfig, new Size(1000, 500)))
            using (var client = new Client("Settings client"))
            using (var other = new Client("Other client"))
            {
                var settings = new CurrentClientSettingsManager("Settings client", client.InteractionManager, client.Service);
                settings.UpdateSettings(new ClientSettings { PubliclyVisible = true, SupportsWindowsControl = true, GlobalLogLevel = (int)LogLevel.Debug });

                var stored = settings.GetSettings();
                Assert.True(stored.PubliclyVisible);
                Assert.True(stored.SupportsWindowsControl);
                Assert.Equal((int)LogLevel.Debug, stored.GlobalLogLevel);

                var properties = new ClientPropertyDictionary { { "theme", "dark" } };
                new CurrentUserProfileManager("Settings client", client.InteractionManager, client.Service).UpdateClientPropertyStore(properties);

                Assert.Equal(properties, new CurrentUserProfileManager("Settings client", client.InteractionManager, client.Service).GetClientPropertyStore());
                Assert.Empty(new CurrentUserProfileManager("Other client", other.InteractionManager, other.Service).GetClientPropertyStore());
            }
        }

        [Fact]
        public void AnotherClientsSettingsAreReachableOnlyWhenItIsPubliclyVisible()
        {
            using (new EyeControlServer(PathsAndConstants.ClientAppConfig, new Size(1000, 500)))
            using (var client = new Client("Asking client"))
            using (var other = new Client("Hidden client"))
            {
                var allClients = new AllClientsSettingsManager(client.InteractionManager, client.Service);
                var currentUser = new CurrentUserProfileManager("Asking client", client.InteractionManager, client.Service);

                Assert.Null(allClients.GetClientSettings("Hidden client"));
                Assert.Throws<InvalidOperationException>(() => currentUser.GetClientInteractionSettings("Hidden client"));

                new CurrentClientSettingsManager("Hidden client", other.InteractionManager, other.Service).UpdateSettings(new ClientSettings { PubliclyVisible = true });

                Assert.True(allClients.GetClientSettings("Hidden client").PubliclyVisible);
            }
        }

        private sealed class Client : IDisposable
        {
            public Client(string name)
            {
                var log = new ErrorReportingService();
                InteractionManager = new ClientInteractionManager(Dispatcher.CurrentDispatcher, log);
                var configuration = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = PathsAndConstants.ClientAppConfig }, ConfigurationUserLevel.None);
                Service = new WcfEyeControlClient(InteractionManager, configuration);
                Service.Register(Process.GetCurrentProcess().Id, name, string.Empty);
                InteractionManager.EyeControlService = Service;
            }

            public ClientInteractionManager InteractionManager { get; private set; }

            public WcfEyeControlClient Service { get; private set; }

            /// <summary>
            /// Mono's duplex channel waits out its whole close timeout on Close, so the test drops the connection.
            /// </summary>
            public void Dispose()
            {
                ((ICommunicationObject)Service.Channel).Abort();
            }
        }
    }
}
