using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Diagnostics;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Brokering.Tests
{
    /// <summary>
    /// A client's requests through the broker as the engine joins it (connector, client manager, broker, client
    /// agent, binary serializer), below the named pipe: the connection hands over the bytes the pipe would.
    /// </summary>
    // Composition is process-wide: the test classes that set it up run one after another.
    [Collection("Composition")]
    public class ClientRequestTests : IDisposable
    {
        internal class NoInstrumentation : IInstrumentation
        {
            public void Decrement(CounterEnum counter) { }
            public void Increment(CounterEnum counter, int n = 1) { }
            public void RawValue(CounterEnum counter, int n) { }
        }

        private class NoWorld : IWorldInfoProvider
        {
            public event EventHandler<QueryInfoEventArgs> Query2 { add { } remove { } }
            public Task<ISnapshot> GetSnapshot(Rectangle bounds) => Task.FromResult<ISnapshot>(null);
            public IInteractor FindInteractorById(string id) => null;
        }

        private class InMemoryConnector : ClientConnectorBase
        {
            public InMemoryConnector(ICommandManager commandManager, IStateManager stateManager) : base(commandManager, stateManager) { }
            public override void StartAcceptingConnections() { }
            public void Connect(Client client) => OnClientConnected(client);
        }

        /// <summary>
        /// The client end of a connection: what the engine sends arrives in Sent (without the size the pipe writer
        /// puts in front), and Receive hands the engine a message as the pipe reader does.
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

        private readonly StateManager _stateManager = new StateManager(new NoInstrumentation());
        private readonly CommandManager _commandManager = new CommandManager();
        private readonly List<bool> _clientPresence = new List<bool>();
        private readonly BlockingCollection<ISnapshot> _snapshots = new BlockingCollection<ISnapshot>();
        private readonly InMemoryConnection _connection = new InMemoryConnection(Guid.NewGuid().ToString());
        private readonly ClientAgentBroker _broker;
        private int _requestId;

        public ClientRequestTests()
        {
            Composition.Initialize(services => services.AddSingleton<IInstrumentation>(new NoInstrumentation()));
            var store = new SimpleInMemoryStateStore(_stateManager, false);
            store.AddPath("test");
            _stateManager.AddProvider(store);
            _stateManager.AddObserver(store);
            _stateManager.SetState(StateBag.CreateForValue("test.value", 1)).Wait();
            // Handled by the interaction engine: whether any client needs tracking.
            _commandManager.RegisterCommandHandler(CommandType.SetClientPresence, command => _clientPresence.Add(command.Data.GetValue<bool>("AtLeastOneClientConnected")));

            _broker = new ClientAgentBroker(_commandManager, _stateManager);
            _broker.InteractorsUpdated += (sender, args) => _snapshots.Add(args.Snapshot);
            var connector = new InMemoryConnector(_commandManager, _stateManager);
            new ClientManager(_broker, new DiagnosticsClientManager(new NoWorld(), null), new[] { connector }).StartAcceptConnections();
            connector.Connect(new ClientAgent(_connection, new BinaryMessageSerializer(null, new NoInstrumentation()), _commandManager, _stateManager, new Timestamper(), new PassThroughSpaceChanger()));
        }

        public void Dispose()
        {
            Composition.UnInitialize();
        }

        private IPropertyBag Request(CommandType commandType, IPropertyBag data)
        {
            int requestId = ++_requestId;
            var metadata = new PropertyBagBuilder { { "RequestType", RequestType.CommandRequest }, { "RequestId", requestId } }.Build();
            _connection.Receive(new Message(MessageType.CallbackRequest, Command.Create(commandType, data), metadata).ConvertToPropertyBag());
            return NextMessage(message => message.GetValue<IPropertyBag>("Header").GetValue<MessageType>("MessageType") == MessageType.CallbackResponse
                && message.GetValue<IPropertyBag>("Header").GetValue<IPropertyBag>("Metadata").GetValue<int>("RequestId") == requestId)
                .GetValue<IPropertyBag>("Body");
        }

        private IPropertyBag NextMessage(Func<IPropertyBag, bool> match)
        {
            while (_connection.Sent.TryTake(out var message, TimeSpan.FromSeconds(10)))
            {
                if (match(message))
                {
                    return message;
                }
            }

            throw new TimeoutException("No such message from the engine");
        }

        private static IPropertyBag StatePathData(string path, IPropertyBag data = null)
        {
            var builder = new PropertyBagBuilder { { "StatePath", path } };
            if (data != null)
            {
                builder.Add("Data", data);
            }

            return builder.Build();
        }

        [Fact]
        public void A_snapshot_reaches_the_engine_with_the_client_prefix()
        {
            var button = Interactor.Create("button", "_RootId", "window", 0, Bounds.CreateRectangular(10, 10, 20, 20));
            var snapshot = Snapshot.Create(0, Bounds.CreateRectangular(0, 0, 100, 100), new[] { button }, new[] { "window" });

            var response = Request(CommandType.CreateSnapshot, snapshot);

            Assert.Equal(ResultCode.SnapshotCommitted, response.GetValue<ResultCode>("Result"));
            Assert.True(_snapshots.TryTake(out var received, TimeSpan.FromSeconds(10)));
            Assert.Equal(_connection.AgentId + "/button", received.Interactors.Single().Id);
            // The connected agent needs tracking: the engine was told a client is present.
            Assert.Equal(new[] { true }, _clientPresence);
        }

        [Fact]
        public void A_state_set_by_the_client_is_read_back_and_an_unknown_one_is_not_found()
        {
            var set = Request(CommandType.SetState, StatePathData("test.value", new PropertyBagBuilder { { "value", 7 } }.Build()));
            var get = Request(CommandType.GetState, StatePathData("test.value"));
            var unknown = Request(CommandType.GetState, StatePathData("test.unknown"));

            Assert.Equal(ResultCode.OK, set.GetValue<ResultCode>("Result"));
            Assert.Equal(ResultCode.OK, get.GetValue<ResultCode>("Result"));
            Assert.Equal(7, get.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<int>("value"));
            Assert.Equal(ResultCode.NotFound, unknown.GetValue<ResultCode>("Result"));
        }

        [Fact]
        public async Task An_observed_state_change_is_notified_to_the_client()
        {
            Request(CommandType.StartObserveState, StatePathData("test.value"));

            await _stateManager.SetState(StateBag.CreateForValue("test.value", 9));

            var notification = NextMessage(message => message.GetValue<IPropertyBag>("Header").GetValue<MessageType>("MessageType") == MessageType.Notification)
                .GetValue<IPropertyBag>("Body").GetValue<IPropertyBag>("Data");
            Assert.Equal(NotificationType.StateChanged, notification.GetValue<NotificationType>("NotificationType"));
            Assert.Equal(9, notification.GetValue<IPropertyBag>("Data").GetValue<IPropertyBag>("Data").GetValue<int>("value"));
        }

        [Fact]
        public void A_query_for_two_virtual_windows_of_one_client_reaches_it_once()
        {
            var windowIds = new[] { _connection.AgentId + "/window1", _connection.AgentId + "/window2" };

            _broker.HandleQuery(Query.Create(new Rectangle(0, 0, 100, 100), "virtualWindowProcessId", windowIds));

            var queries = _connection.Sent.Where(message => message.GetValue<IPropertyBag>("Header").GetValue<MessageType>("MessageType") == MessageType.QueryMessageCreate);
            Assert.Single(queries);
        }
    }
}
