/*
 * Accepts client handshakes on a pool of connector pipes and hands each accepted client its own
 * connection. StartAcceptingConnections opens MaxConnections pipes that share one session-based
 * name, each run on a long-running task. PipeOnMessageReceived passes each incoming message to
 * RespondClient, which reads a UTF-8 command and answers with the major or minor assembly version
 * or, for CONNECT, checks the key, parses parameters, creates a ClientAgent or DiagnosticsClient
 * and replies with that connection's pipe address. When a connector pipe closes, its handlers are
 * detached, it leaves _connectorPipes, and a replacement listener starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.Brokering.Diagnostics;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Communication.NamedPipes
{
    /// <summary>
    /// Client connector that accepts client connections over named pipes.
    /// </summary>
    public class NamedPipeClientConnector : ClientConnectorBase
    {
        /// <summary>
        /// Serves as both the number of listeners StartAcceptingConnections opens and the instance
        /// limit passed to each NamedPipe.
        /// </summary>
        private const int MaxConnections = 10;
        /// <summary>
        /// HandleConnect goes on only when the key sent by the client equals this value exactly,
        /// using an ordinal, case-sensitive string.Equals.
        /// </summary>
        private const string ApiKey = "YOUR_API_KEY";
        /// <summary>
        /// {0} is replaced with the current process's session id, so session 1 gives
        /// TOBII_Connector_Pipe_1.1_1; the engine configuration state can supply a different
        /// template.
        /// </summary>
        private const string DefaultConnectorPipeNameTemplate = "TOBII_Connector_Pipe_1.1_{0}";
        /// <summary>
        /// Passed to each NamedPipeClientConnection together with the client id; the engine
        /// configuration state can supply a different template.
        /// </summary>
        private const string DefaultConnectionPipeNameTemplate = "TOBII_ClientConnection_{0}";
        /// <summary>
        /// Turns a bare pipe name into a local pipe path; a pipe name of P becomes \\.\pipe\P,
        /// which is what the client receives after CONNECT.
        /// </summary>
        private const string PipeAddressTemplate = "\\\\.\\pipe\\{0}";

        private readonly ITimestamper _timestamper;
        private readonly ISpaceChanger _spaceChanger;
        private readonly IInstrumentation _instrumentation;
        private readonly string _connectorPipeName;
        private readonly string _connectorPipeNameTemplate;
        private readonly string _connectionPipeNameTemplate;
        /// <summary>
        /// Connector pipes that are currently listening. Access is locked on the list itself
        /// because StartListener, PipeOnClosed and disposal can run on different threads.
        /// </summary>
        private readonly List<NamedPipe> _connectorPipes = new List<NamedPipe>();

        /// <summary>
        /// Initializes an instance of <see cref="NamedPipeClientConnector"/>.
        /// </summary>
        /// <param name="commandManager">Command manager instance.</param>
        /// <param name="stateManager">State manager instance.</param>
        /// <param name="timestamper">Timestamper instance.</param>
        /// <param name="spaceChanger">The default space changing implementation.</param>
        /// <param name="instrumentation">Instrumentation instance.</param>
        public NamedPipeClientConnector(
            ICommandManager commandManager,
            IStateManager stateManager,
            ITimestamper timestamper,
            ISpaceChanger spaceChanger,
            IInstrumentation instrumentation)
            : base(commandManager, stateManager)
        {
            _timestamper = timestamper;
            _spaceChanger = spaceChanger;
            _instrumentation = instrumentation;
            // A configured template wins; the default constant is used only when the state holds
            // no value.
            _connectorPipeNameTemplate = stateManager.GetStateValueOrFallback<string>((PropertyPath)"engineConfig.EyeX_ConnectorPipeNameTemplate", DefaultConnectorPipeNameTemplate);
            _connectionPipeNameTemplate = stateManager.GetStateValueOrFallback<string>((PropertyPath)"engineConfig.EyeX_ConnectionPipeNameTemplate", DefaultConnectionPipeNameTemplate);
            // Computed once, so every listener opened later, including replacements, uses this
            // same name.
            _connectorPipeName = string.Format(_connectorPipeNameTemplate, System.Diagnostics.Process.GetCurrentProcess().SessionId);
        }

        /// <summary>
        /// Called when instance is disposing managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            NamedPipe[] pipes;
            lock (_connectorPipes)
            {
                // Copies and clears under the lock, then disposes outside it, so no pipe is
                // disposed while the lock is held.
                pipes = _connectorPipes.ToArray();
                _connectorPipes.Clear();
            }

            foreach (NamedPipe pipe in pipes)
            {
                // Handlers are detached before Dispose so a Closed event raised during disposal
                // never reaches PipeOnClosed, which would start a new listener while shutting
                // down.
                pipe.Closed -= PipeOnClosed;
                pipe.MessageReceived -= PipeOnMessageReceived;
                pipe.Dispose();
            }

            base.DisposeManagedResources();
        }

        /// <summary>
        /// Starts listening for client connections.
        /// </summary>
        public override void StartAcceptingConnections()
        {
            this.LogInfo("Initializing named pipe connector!");
            // Opens all instances up front; PipeOnClosed starts a new listener for each one that
            // closes.
            for (int i = 0; i < MaxConnections; i++)
            {
                StartListener();
            }
        }

        /// <summary>
        /// Creates a connector pipe and starts reading it.
        /// </summary>
        private void StartListener()
        {
            var pipe = new NamedPipe(_connectorPipeName, MaxConnections);
            // Handlers are attached and the pipe registered before Run starts, so events raised as
            // soon as it runs are handled.
            pipe.Closed += PipeOnClosed;
            pipe.MessageReceived += PipeOnMessageReceived;
            lock (_connectorPipes)
            {
                _connectorPipes.Add(pipe);
            }
            // Run occupies its task for the pipe's lifetime, so LongRunning hints the scheduler to
            // give it a dedicated thread instead of a thread-pool thread.
            Task.Factory.StartNew(pipe.Run, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Writes the address of the client connection pipe to the response.
        /// </summary>
        /// <param name="connection">Established connection.</param>
        /// <param name="responseMessage">Response message.</param>
        private static void CreateConnectResponseMessage(NamedPipeClientConnection connection, MemoryStream responseMessage)
        {
            string pipeAddress = string.Format(PipeAddressTemplate, connection.PipeName);
            // The writer is not disposed, because disposing a BinaryWriter would close the
            // response stream that RespondClient still has to send.
            var writer = new BinaryWriter(responseMessage);
            writer.WriteUTF8String(pipeAddress);
            writer.Flush();
        }

        /// <summary>
        /// Writes the requested part of the version to the response.
        /// </summary>
        /// <param name="responseMessage">Response message.</param>
        /// <param name="versionToken">Part of the version to write.</param>
        private static void CreateVersionResponseMessage(MemoryStream responseMessage, VersionToken versionToken)
        {
            var writer = new BinaryWriter(responseMessage);
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            switch (versionToken)
            {
                case VersionToken.Major:
                    writer.WriteUTF8String(version.Major.ToString());
                    break;
                case VersionToken.Minor:
                    writer.WriteUTF8String(version.Minor.ToString());
                    break;
            }

            writer.Flush();
        }

        private static void SendResponseMessage(NamedPipe pipe, MemoryStream responseMessage)
        {
            pipe.Write(responseMessage);
        }

        /// <summary>
        /// Checks the key sent by the client.
        /// </summary>
        /// <param name="key">Key sent by the client.</param>
        /// <returns><c>true</c> if the key is valid, <c>false</c> otherwise.</returns>
        private bool ValidateApiKey(string key)
        {
            try
            {
                // On a mismatch HandleConnect returns before writing anything, so the client gets
                // a response without a pipe address.
                if (!string.Equals(ApiKey, key))
                {
                    this.LogWarning("Invalid API key");
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to extract API key from message", e);
                return false;
            }
        }

        /// <summary>
        /// Any failure while handling, including an unknown command, is logged here and nothing is
        /// written back to the pipe.
        /// </summary>
        private void PipeOnMessageReceived(object sender, MessageReceivedEventArgs<Stream> args)
        {
            Stream message = args.Message;
            try
            {
                var reader = new BinaryReader(message);
                RespondClient((NamedPipe)sender, reader);
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to establish connection", e);
            }
        }

        /// <summary>
        /// Handles a command from the client and sends the response.
        /// </summary>
        /// <param name="pipe">Pipe the command came from.</param>
        /// <param name="reader">Reader of the command message.</param>
        private void RespondClient(NamedPipe pipe, BinaryReader reader)
        {
            // Every message begins with a UTF-8 command string; the bytes after it belong to that
            // command.
            string command = reader.ReadUTF8String();
            var responseMessage = new MemoryStream();
            using (new StreamSizeHelper(responseMessage))
            {
                switch (command)
                {
                    case "GET_VERSION":
                        CreateVersionResponseMessage(responseMessage, VersionToken.Major);
                        break;
                    case "GET_MINORVERSION":
                        CreateVersionResponseMessage(responseMessage, VersionToken.Minor);
                        break;
                    case "CONNECT":
                        HandleConnect(reader, responseMessage);
                        break;
                    default:
                        // Thrown before any response is sent; PipeOnMessageReceived catches and
                        // logs it.
                        throw new Exception(string.Format("Unknown command: {0}", command));
                }
            }

            // Rewinds after the writes so the pipe sends the response from its first byte.
            responseMessage.Position = 0;
            SendResponseMessage(pipe, responseMessage);
        }

        /// <summary>
        /// Reads the connection parameters and establishes the client connection.
        /// </summary>
        /// <param name="reader">Reader of the command message.</param>
        /// <param name="responseMessage">Response message.</param>
        private void HandleConnect(BinaryReader reader, MemoryStream responseMessage)
        {
            // The key must directly follow the command; everything after it is a sequence of named
            // parameters read until the stream ends.
            string key = reader.ReadUTF8String();
            if (!ValidateApiKey(key))
            {
                return;
            }

            var connectionParams = new ConnectionParams();
            // Each parameter is a UTF-8 name followed by its value; a name not matched below has
            // no value read, and the loop moves on to the next name.
            while (!reader.BaseStream.IsEof())
            {
                string parameterName = reader.ReadUTF8String();
                switch (parameterName)
                {
                    case "CLIENT_VERSION":
                        // Two Int32 values, high part first, then low part.
                        connectionParams.ClientVersionHigh = reader.ReadInt32();
                        connectionParams.ClientVersionLow = reader.ReadInt32();
                        break;
                    case "CLIENT_ID":
                        // The id comes from a new GUID in the hyphenated "D" format, with hex
                        // digit groups of 8-4-4-4-12, rather than from the message.
                        connectionParams.ClientId = Guid.NewGuid().ToString("D");
                        break;
                    case "CLIENT_MODE":
                        connectionParams.ClientMode = (ClientMode)reader.ReadInt32();
                        break;
                    case "LITERAL_LIST":
                        // An Int32 count followed by that many UTF-8 strings; a count of zero or
                        // less yields an empty array. Without LITERAL_LIST, Literals stays null.
                        int count = reader.ReadInt32();
                        var literals = new List<string>();
                        for (int i = 0; i < count; i++)
                        {
                            literals.Add(reader.ReadUTF8String());
                        }
                        connectionParams.Literals = literals.ToArray();
                        break;
                }
            }

            // The client is created and OnClientConnected raised before its pipe address is
            // written into the response.
            CreateConnectResponseMessage(EstablishConnection(connectionParams), responseMessage);
        }

        private NamedPipeClientConnection EstablishConnection(ConnectionParams connectionParams)
        {
            var connection = new NamedPipeClientConnection(connectionParams.ClientId, _connectionPipeNameTemplate);
            Client client = CreateClient(connection, connectionParams);
            OnClientConnected(client);
            return connection;
        }

        private Client CreateClient(NamedPipeClientConnection connection, ConnectionParams connectionParams)
        {
            // The serializer is built from the literals the client sent in LITERAL_LIST.
            var serializer = new BinaryMessageSerializer(connectionParams.Literals, _instrumentation);
            // Only Diagnostics mode gets a DiagnosticsClient, which takes no space changer; any
            // other mode value, including one never sent, gets a ClientAgent.
            if (connectionParams.ClientMode == ClientMode.Diagnostics)
            {
                return new DiagnosticsClient(connection, serializer, CommandManager, StateManager, _timestamper);
            }

            return new ClientAgent(connection, serializer, CommandManager, StateManager, _timestamper, _spaceChanger);
        }

        private void PipeOnClosed(object sender, EventArgs eventArgs)
        {
            // Detaches and drops the sender when it is a NamedPipe, then starts a replacement
            // listener either way.
            var closedPipe = sender as NamedPipe;
            if (closedPipe != null)
            {
                closedPipe.Closed -= PipeOnClosed;
                closedPipe.MessageReceived -= PipeOnMessageReceived;
                lock (_connectorPipes)
                {
                    _connectorPipes.Remove(closedPipe);
                }
            }

            StartListener();
        }

        /// <summary>
        /// Parameters sent by the client when connecting.
        /// </summary>
        internal class ConnectionParams
        {
            /// <summary>
            /// Set only by the CLIENT_ID parameter; stays null when that parameter is not sent.
            /// </summary>
            public string ClientId { get; set; }

            public int ClientVersionHigh { get; set; }

            public int ClientVersionLow { get; set; }

            public ClientMode ClientMode { get; set; }

            public string[] Literals { get; set; }
        }

        /// <summary>
        /// Selects which part of the assembly version CreateVersionResponseMessage writes; any
        /// other value writes nothing.
        /// </summary>
        private enum VersionToken
        {
            Major = 0,
            Minor = 1
        }
    }
}
