using System;
using System.Collections.Concurrent;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Tobii.EyeX.Brokering;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Threading;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Mediation;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Tobii.JalmeTro.Engine;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// The engine's start as Program.OnStartup runs it (without the WPF Application): the composer's catalog, the
    /// engine created and started, and a client connected through the broker.
    /// </summary>
    [Collection("Composition")]
    public partial class EngineStartTests : IDisposable
    {
        /// <summary>
        /// Hands the engine a client as the named pipe connector would, once the engine accepts connections.
        /// </summary>
        private class InMemoryConnector : ClientConnectorBase
        {
            public bool Accepting;
            public InMemoryConnector(ICommandManager commandManager, IStateManager stateManager) : base(commandManager, stateManager) { }
            public override void StartAcceptingConnections() => Accepting = true;
            public void Connect(Brokering.Client client) => OnClientConnected(client);
        }

        /// <summary>
        /// The client end of a connection: what the engine sends arrives in Sent (without the size the pipe writer
        /// puts in front).
        /// </summary>
        private class InMemoryConnection : ClientConnectionBase
        {
            public readonly BlockingCollection<IPropertyBag> Sent = new BlockingCollection<IPropertyBag>();
            public InMemoryConnection(string agentId) : base(agentId) { }

            public override void SendData(Stream data)
            {
                var bytes = new MemoryStream();
                data.CopyTo(bytes);
                Sent.Add(BinaryPropertyBagSerializer.Deserialize(bytes.ToArray().Skip(sizeof(int)).ToArray(), null));
            }

            public void Receive(IPropertyBag message) => OnMessageReceived(BinaryPropertyBagSerializer.Serialize(message));
        }

        private class NoWindows : IProcessLocator, ICachedWindowsLocator, IShotgunInfoProvider
        {
            public IDictionary<string, List<ulong>> FindProcesses(double x, double y, double width, double height) => new Dictionary<string, List<ulong>>();
            public IEnumerable<WindowInfoMgd2> CachedWindows => new WindowInfoMgd2[0];
            public Task<PointCacheImageData> GetPointCacheImage() => Task.FromResult<PointCacheImageData>(null);
        }

        private class NoGraph : INodeGraph
        {
            public void UpdateInteractorRelatedWantsData(bool wantsData) { }
            public void Start(bool enableDiagnostics) { }
        }

        private class UiDispatcherProvider : IUiDispatcherProvider
        {
            public Dispatcher UiDispatcher { get; } = Dispatcher.CurrentDispatcher;
        }

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "068-tests-" + Guid.NewGuid().ToString("N"));
        private EngineComposer _composer;

        public EngineStartTests()
        {
            // The settings files (application data) and the TetConfig stand-in's store go to a fresh folder.
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
            Environment.SetEnvironmentVariable("TETCONFIG_DIR", _folder);
        }

        public void Dispose()
        {
            Composition.UnInitialize();
            _composer?.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The engine composed and started as Program does; the window manager over the given desktop (none by default).
        /// </summary>
        private EngineComponent StartEngine(IPropertyBag appSettings, Func<IStateManager, IWindowManager> windowManager = null)
        {
            Composition.Initialize(services =>
            {
                _composer = new EngineComposer(appSettings, new CurrentEngineFilePaths());
                _composer.ConfigureCatalog(services);
                // What Program adds to the catalog.
                services.AddSingleton<IUiDispatcherProvider>(new UiDispatcherProvider());
                services.AddSingleton<IRegistryMonitorFactory, RegistryMonitorFactory>();
                services.AddSingleton<ISystemInformationFactory, SystemInformationFactory>();
                services.AddSingleton<IConfigApplicationLauncher, ConfigApplicationLauncher>();
                // Not on Mono: the Win32 window layer (user32), WMI (machine info), the gaze graph's visualizer window
                // (WPF), message-mode named pipes: clients come through an in-memory connector instead of the pipe one.
                // The window cache gets the given desktop (none by default).
                services.Replace(ServiceDescriptor.Singleton<IClientConnector, InMemoryConnector>());
                services.Replace(ServiceDescriptor.Singleton<INodeGraph>(new NoGraph()));
                services.Replace(ServiceDescriptor.Singleton(s => (windowManager ?? NoDesktop)(s.GetRequiredService<IStateManager>())));
                services.Replace(ServiceDescriptor.Singleton<IProcessLocator>(new NoWindows()));
                services.Replace(ServiceDescriptor.Singleton<ICachedWindowsLocator>(new NoWindows()));
                services.Replace(ServiceDescriptor.Singleton<IShotgunInfoProvider>(new NoWindows()));
                services.Remove(services.Single(s => s.ImplementationType == typeof(GenericMachineInfoStateComponent)));
            });
            return _composer.CreateEngine();
        }

        private static IWindowManager NoDesktop(IStateManager stateManager) => Win32CachedWindowManager.CreateForSystemTests(stateManager,
            null, (x, y) => IntPtr.Zero, hwnd => new WindowInfoMgd2Extended(), hwnd => "", hwnd => new Rectangle(), null, null, null);

        /// <summary>
        /// A client connected to the started engine through the in-memory connector.
        /// </summary>
        private static InMemoryConnection Connect()
        {
            var connector = Composition.Container.ResolveAll<IClientConnector>().OfType<InMemoryConnector>().Single();
            Assert.True(connector.Accepting);
            var connection = new InMemoryConnection(Guid.NewGuid().ToString());
            connector.Connect(new ClientAgent(connection, new BinaryMessageSerializer(null, Composition.ResolveInstance<IInstrumentation>()),
                Composition.ResolveInstance<ICommandManager>(), Composition.ResolveInstance<IStateManager>(), new Timestamper(), new PassThroughSpaceChanger()));
            return connection;
        }

        [Fact]
        public void The_started_engine_answers_a_connected_client()
        {
            var settings = Path.Combine(_folder, "Tobii", "Tobii Interaction");
            Directory.CreateDirectory(settings);
            File.WriteAllText(Path.Combine(settings, "engine.debugSettings.txt"), "{\"debug\":{\"debugKey\":true}}");
            // The engine's settings are strings, as the program's configuration file gives them.
            StartEngine(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" }, { "EyeX_WebSocketPort", "44050" } }.Build());

            var connection = Connect();

            var webSocketPort = GetState(connection, 1, "engineConfig.EyeX_WebSocketPort");
            var debugKey = GetState(connection, 2, "debug.debugKey");

            // The program's settings are the engine's engineConfig state; the optional debug settings file is read.
            Assert.Equal("44050", webSocketPort.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<string>("EyeX_WebSocketPort"));
            Assert.True(debugKey.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<bool>("debugKey"));
        }

        [Fact]
        public void A_composer_whose_engine_was_never_created_is_disposed_without_error()
        {
            _composer = new EngineComposer(new PropertyBagBuilder().Build(), new CurrentEngineFilePaths());

            _composer.Dispose();

            Assert.True(_composer.IsDisposed);
        }

        private static IPropertyBag GetState(InMemoryConnection connection, int requestId, string statePath)
        {
            var response = Send(connection, requestId, CommandType.GetState, "StatePath", statePath);
            Assert.Equal(ResultCode.OK, response.GetValue<ResultCode>("Result"));
            return response;
        }

        /// <summary>
        /// Sends a command with one argument and returns the engine's answer to it.
        /// </summary>
        private static IPropertyBag Send(InMemoryConnection connection, int requestId, CommandType commandType, string key, string value)
        {
            var metadata = new PropertyBagBuilder { { "RequestType", RequestType.CommandRequest }, { "RequestId", requestId } }.Build();
            var request = Command.Create(commandType, new PropertyBagBuilder { { key, value } }.Build());
            connection.Receive(new Message(MessageType.CallbackRequest, request, metadata).ConvertToPropertyBag());

            while (connection.Sent.TryTake(out var message, TimeSpan.FromSeconds(10)))
            {
                var header = message.GetValue<IPropertyBag>("Header");
                if (header.GetValue<MessageType>("MessageType") == MessageType.CallbackResponse
                    && header.GetValue<IPropertyBag>("Metadata").GetValue<int>("RequestId") == requestId)
                {
                    return message.GetValue<IPropertyBag>("Body");
                }
            }

            throw new TimeoutException("No answer from the engine");
        }
    }
}
