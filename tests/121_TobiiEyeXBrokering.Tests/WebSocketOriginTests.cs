using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.Brokering.Communication.WebSockets;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.Licensing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Brokering.Tests
{
    /// <summary>
    /// A browser page on this machine connecting to the websocket connector: its licence names the sites it may be
    /// used from, and the page's origin decides.
    /// </summary>
    [Collection("Composition")]
    public class WebSocketOriginTests : IDisposable
    {
        private const string AppKey = "app-key";

        /// <summary>
        /// The application licences the test knows: one key, for pages of allowed.example.
        /// </summary>
        private class KnownLicences : ILicenseService
        {
            public WebLicense VerifyAndExtractLicenseFromApiKey(string apiKey)
            {
                if (apiKey != AppKey)
                {
                    throw new ArgumentException("Unknown key");
                }

                return new WebLicense { KeyId = AppKey, AppName = "Test page", AllowedUrl = "allowed.example", ValidFrom = DateTime.Now.AddDays(-1), ValidTo = DateTime.Now.AddDays(1) };
            }
        }

        private readonly WebSocketClientConnector _connector;
        private readonly int _port;

        public WebSocketOriginTests()
        {
            Composition.Initialize(services => services.AddSingleton<IInstrumentation>(new ClientRequestTests.NoInstrumentation()));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var stateManager = new StateManager(new ClientRequestTests.NoInstrumentation());
            _connector = new WebSocketClientConnector(new CommandManager(), stateManager, null, new Timestamper(),
                new Fleck.WebSocketServer(_port, "ws://127.0.0.1:0/"), new PassThroughSpaceChanger(), new KnownLicences());
            _connector.StartAcceptingConnections();
        }

        public void Dispose()
        {
            _connector.Dispose();
            Composition.UnInitialize();
        }

        /// <summary>
        /// Connects as a page of the given origin, sends its connection parameters and returns the engine's first
        /// message, or null when the engine closes the connection instead.
        /// </summary>
        private string Connect(string origin)
        {
            string reply = null;
            using (var answered = new ManualResetEventSlim())
            using (var socket = new WebSocketSharp.WebSocket($"ws://127.0.0.1:{_port}/?AppKey={AppKey}") { Origin = origin })
            {
                socket.OnMessage += (sender, args) => { reply = args.Data; answered.Set(); };
                socket.OnClose += (sender, args) => answered.Set();
                socket.Connect();
                socket.Send("{\"mode\":\"none\"}");
                Assert.True(answered.Wait(TimeSpan.FromSeconds(10)));
            }

            return reply;
        }

        [Fact]
        public void A_page_from_a_licensed_site_gets_the_initialization_message()
        {
            var reply = Connect("http://allowed.example");

            Assert.NotNull(reply);
            Assert.Contains("\"constants\"", reply);
        }

        [Fact]
        public void A_page_from_another_site_is_disconnected()
        {
            Assert.Null(Connect("http://other.example"));
        }
    }
}
