using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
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
using Tobii.EyeX.Components.Moonshot;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Core.Nodes;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Mediation;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;
using Tobii.JalmeTro.Engine;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Engine.Tests
{
    /// <summary>
    /// A client connected to the started engine (composed as Program.OnStartup does, without the WPF Application)
    /// reads the screen bounds and sends commands.
    /// </summary>
    [Collection("Composition")]
    public class ScreenBoundsAndCommandResultTests : IDisposable
    {
        private class InMemoryConnector : ClientConnectorBase
        {
            public InMemoryConnector(ICommandManager commandManager, IStateManager stateManager) : base(commandManager, stateManager) { }
            public override void StartAcceptingConnections() { }
            public void Connect(Brokering.Client client) => OnClientConnected(client);
        }

        private class InMemoryConnection : ClientConnectionBase
        {
            public readonly BlockingCollection<IPropertyBag> Sent = new BlockingCollection<IPropertyBag>();
            public InMemoryConnection() : base(Guid.NewGuid().ToString()) { }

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
        private readonly InMemoryConnection _connection = new InMemoryConnection();
        private int _requestId;

        public ScreenBoundsAndCommandResultTests()
        {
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

        private void StartEngineAndConnect()
        {
            Composition.Initialize(services =>
            {
                _composer = new EngineComposer(new PropertyBagBuilder { { "JalmeTro_EmulateEyeTrackerUsingMouse", "false" } }.Build(),
                    new CurrentEngineFilePaths());
                _composer.ConfigureCatalog(services);
                // What Program adds to the catalog.
                services.AddSingleton<IUiDispatcherProvider>(new UiDispatcherProvider());
                services.AddSingleton<IRegistryMonitorFactory, RegistryMonitorFactory>();
                services.AddSingleton<ISystemInformationFactory, SystemInformationFactory>();
                services.AddSingleton<IConfigApplicationLauncher, ConfigApplicationLauncher>();
                // Not on Mono: user32 (window manager and lookups), WMI (both machine info components), the gaze graph's
                // WPF window, message-mode pipes (the client comes through an in-memory connector).
                services.Replace(ServiceDescriptor.Singleton<IClientConnector, InMemoryConnector>());
                services.Replace(ServiceDescriptor.Singleton<INodeGraph>(new NoGraph()));
                services.Replace(ServiceDescriptor.Singleton<IWindowManager>(s => Win32CachedWindowManager.CreateForSystemTests(s.GetRequiredService<IStateManager>(),
                    null, (x, y) => IntPtr.Zero, hwnd => new WindowInfoMgd2Extended(), hwnd => "", hwnd => new Tech.NETCommon.Mathematics.Rectangle(), null, null, null)));
                services.Replace(ServiceDescriptor.Singleton<IProcessLocator>(new NoWindows()));
                services.Replace(ServiceDescriptor.Singleton<ICachedWindowsLocator>(new NoWindows()));
                services.Replace(ServiceDescriptor.Singleton<IShotgunInfoProvider>(new NoWindows()));
                services.Remove(services.Single(s => s.ImplementationType == typeof(GenericMachineInfoStateComponent)));
                services.Remove(services.Single(s => s.ImplementationType == typeof(MoonshotMachineInfoStateComponent)));
            });
            _composer.CreateEngine();
            Composition.Container.ResolveAll<IClientConnector>().OfType<InMemoryConnector>().Single().Connect(new ClientAgent(_connection,
                new BinaryMessageSerializer(null, Composition.ResolveInstance<IInstrumentation>()), Composition.ResolveInstance<ICommandManager>(),
                Composition.ResolveInstance<IStateManager>(), new Timestamper(), new PassThroughSpaceChanger()));
        }

        [Fact]
        public void A_client_reads_the_screen_bounds_as_a_rectangle()
        {
            StartEngineAndConnect();
            var response = Send(CommandType.GetState, "StatePath", "eyeTracking.screenBounds");

            Assert.Equal(ResultCode.Ok, response.GetValue<ResultCode>("Result"));
            Assert.Equal(Composition.ResolveInstance<EyeTrackingConfigurationProvider>().ScreenBounds,
                response.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("screenBounds").ToRectangle());
        }

        [Fact]
        public void A_created_profile_is_answered_with_success_and_a_refused_one_with_its_error()
        {
            StartEngineAndConnect();
            Assert.Equal(ResultCode.Ok, Send(CommandType.CreateProfile, "ProfileName", "Reading").GetValue<ResultCode>("Result"));
            Assert.Equal(ResultCode.ProfileAlreadyExists, Send(CommandType.CreateProfile, "ProfileName", "Reading").GetValue<ResultCode>("Result"));
            Assert.Equal(ResultCode.InvalidArgument, Send(CommandType.CreateProfile, "ProfileName", "").GetValue<ResultCode>("Result"));
        }

        private IPropertyBag Send(CommandType commandType, string key, string value)
        {
            var requestId = ++_requestId;
            var metadata = new PropertyBagBuilder { { "RequestType", RequestType.CommandRequest }, { "RequestId", requestId } }.Build();
            var request = Command.Create(commandType, new PropertyBagBuilder { { key, value } }.Build());
            _connection.Receive(new Message(MessageType.CallbackRequest, request, metadata).ConvertToPropertyBag());

            while (_connection.Sent.TryTake(out var message, TimeSpan.FromSeconds(10)))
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
