/*
 * Runs a secure WebSocket server on the loopback address and turns accepted sockets into client
 * agents that work with the command and state managers. On each incoming message, the socket must
 * come from a loopback peer address, carry an AppKey query parameter, and carry a license whose
 * allowed URLs match the origin and whose validity window covers the current time; any failure
 * closes the socket. An accepted socket first receives an initialization message of enum and
 * constant tables. Its message is then parsed as connection parameters and registered either as a
 * master agent, keyed by its MasterId in a shared concurrent dictionary, or as a slave attached to
 * a master found there or to a placeholder master created on first need. License outcomes are
 * reported through events and statistics, and closed masters remove themselves from the
 * dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Cryptography;
using Fleck;
using Tobii.EyeX.Brokering.Agents.Web;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Json;
using Tobii.EyeX.Common.Licensing;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Statistics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;
using Tobii.EyeX.Common.Ioc;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Communication.WebSockets
{
    /// <summary>
    ///     Main class of using websockets to connect clients to the server
    /// </summary>
    public class WebSocketClientConnector : ClientConnectorBase
    {
        /// <summary>
        /// Holds master agents keyed by ClientId. Entries are added in AddMasterWebClient and
        /// removed when the master raises ConnectionClosed. Slaves look up their master here by the
        /// MasterId they send.
        /// </summary>
        private readonly ConcurrentDictionary<string, MasterWebClientAgent> _webClientAgents =
          new ConcurrentDictionary<string, MasterWebClientAgent>();

        /// <summary>
        /// Assigned only in StartAcceptingConnections and cleared on dispose, so it is null before
        /// the connector starts and after it is disposed.
        /// </summary>
        private IWebSocketServer _server;

        /// <summary>
        /// Placeholder master for slaves that name no registered master. It is created on first
        /// need in HandleSlaveConnection, shared by every later such slave, and disposed along with
        /// the connector.
        /// </summary>
        private MasterWebClientAgent _openConnectionsMasterWebAgent;
        private readonly ITimestamper _timestamper;
        private readonly ISpaceChanger _defaultSpaceChanger;
        private readonly ILicenseService _licenseService;

        /// <summary>
        /// A factory rather than a server instance, so the server is built only when
        /// StartAcceptingConnections runs. ServerPort is therefore read from state at start time,
        /// not at construction.
        /// </summary>
        private readonly Func<IWebSocketServer> _getWebSocketServer;

        public WebSocketClientConnector(
          ICommandManager commandManager, IStateManager stateManager, ISecurityNotifier notifier, ITimestamper timestamper, IWebSocketServer webSocketServer, ISpaceChanger defaultSpaceChanger, ILicenseService licenseService)
          : this(commandManager, stateManager, notifier, timestamper, defaultSpaceChanger, licenseService)
        {
            // Replaces the secure factory set by the chained constructor, so this overload always
            // starts the injected server instead of building one with the embedded certificate.
            _getWebSocketServer = () => webSocketServer;
        }

        /// <summary>
        /// Constructor used by composition. The other overload chains to it and then overrides the
        /// server factory.
        /// </summary>
        [ImportingConstructor]
        public WebSocketClientConnector(
          [Import] ICommandManager commandManager, [Import] IStateManager stateManager, [Import] ISecurityNotifier notifier, [Import] ITimestamper timestamper, [Import] ISpaceChanger defaultSpaceChanger, [Import] ILicenseService licenseService)
          : base(commandManager, stateManager)
        {
            _timestamper = timestamper;
            _defaultSpaceChanger = defaultSpaceChanger;
            _licenseService = licenseService;

            // Routes Fleck's log output into this connector's log. Error and warning messages both
            // go out as warnings, debug output is dropped, and other levels fall through the
            // switch unlogged. Because FleckLog.LogAction is static, the most recently constructed
            // connector's handler is the one in effect.
            FleckLog.LogAction = (level, message, ex) =>
            {
                switch (level)
                {
                    case LogLevel.Error:
                        this.LogWarning(message);
                        break;
                    case LogLevel.Warn:
                        this.LogWarning(message);
                        break;
                    case LogLevel.Debug:
                        break;
                }
            };

            // The port is read from ServerPort when the factory runs. The certificate is rebuilt
            // from the base64 PKCS#12 data on every call, and UserKeySet places its private key in
            // the current user's key store.
            _getWebSocketServer = () => new WebSocketServer(ServerPort, "wss://127.0.0.1:0/")
            {
                // Wildcard port to tell Fleck this is a secure connection.
                Certificate = new X509Certificate2(Convert.FromBase64String(CertString),
                              "<certificate-password>",
                              X509KeyStorageFlags.UserKeySet)
            };
        }

        /// <summary>
        /// Base64-encoded PKCS#12 data that the server factory decodes and opens with a password.
        /// </summary>
        private const string CertString = "<pkcs12-certificate-base64>";

        /// <summary>
        /// These events are raised synchronously inside TryVerifyAuthenticationToken, at most one
        /// per verification, before the socket is accepted or closed.
        /// </summary>
        public event EventHandler<ConnectionLicense> OnDisallowedConnect;
        public event EventHandler<ConnectionLicense> OnExpiredLicenseConnect;
        public event EventHandler<ConnectionLicense> OnDemoAppConnect;
        public event EventHandler<ConnectionLicense> OnApprovedConnect;
        public event EventHandler<string> OnCorruptLicenseConnect;

        /// <summary>
        /// Event payload pairing the license extracted from the AppKey with the host part of the
        /// connection's origin.
        /// </summary>
        public class ConnectionLicense
        {
            public WebLicense WebLicense;
            public string HostName;

            public ConnectionLicense(WebLicense webLicense, string hostName)
            {
                WebLicense = webLicense;
                HostName = hostName;
            }
        }

        public int ServerPort
        {
            get
            {
                // Falls back to 44049 when the engine config has no EyeX_WebSocketPort value.
                return StateManager.GetStateValueOrFallback("engineConfig.EyeX_WebSocketPort", 44049);
            }
        }

        public override void StartAcceptingConnections()
        {
            this.LogInfo("Initializing web socket connector!");

            _server = _getWebSocketServer();
            _server.Start(socketConnection =>
            {
                // Every check runs inside the message handler, so a socket is judged when a
                // message arrives rather than when it opens. The body of that message supplies the
                // connection parameters.
                socketConnection.OnMessage = message =>
                {
                    if (!ConnectionIsFromLocalhost(socketConnection))
                    {
                        socketConnection.Close();
                        return;
                    }

                    var authenticationToken = GetAuthenticationTokenFromConnection(socketConnection);
                    if (authenticationToken == null)
                    {
                        socketConnection.Close();
                        return;
                    }

                    var origin = new Uri(socketConnection.ConnectionInfo.Origin == "null" ? "http://127.0.0.1" : socketConnection.ConnectionInfo.Origin);
                    WebLicense license;
                    if (!TryVerifyAuthenticationToken(authenticationToken, origin, out license))
                    {
                        socketConnection.Close();
                        return;
                    }

                    try
                    {
                        // Sent before the parameters are parsed, so a client whose message fails
                        // to deserialize has still received the tables. The resulting exception is
                        // only logged below.
                        SendInitializationMessage(socketConnection);
                        var connectionParams = message.Deserialize<ConnectionParameters>();
                        // The token is always the socket's connection id, overriding any Token
                        // value the client sent.
                        connectionParams.Token = socketConnection.ConnectionInfo.Id.ToString();
                        socketConnection.OnClose = null;
                        // A Mode other than "master" or "slave", including null, matches no case,
                        // so no agent is created for the socket.
                        switch (connectionParams.Mode)
                        {
                            case "master":
                                // The master's id is the client-supplied MasterId, which becomes
                                // the dictionary key that slaves use to find it. A slave gets a
                                // fresh GUID instead.
                                var masterConnection = new WebSocketClientConnection(connectionParams.MasterId, socketConnection);
                                HandleMasterConnection(masterConnection);
                                break;
                            case "slave":
                                var slaveConnection = new WebSocketClientConnection(Guid.NewGuid().ToString(), socketConnection);
                                HandleSlaveConnection(slaveConnection, connectionParams, license);
                                break;
                        }
                    }
                    catch (Exception exception)
                    {
                        this.LogWarning(exception.Message, exception);
                    }
                };
            });
        }

        /// <summary>
        /// Rebuilds an absolute URL from Host and Path so that Uri can split out the query, then
        /// returns the value of the last AppKey pair, or null if there is none. For example,
        /// "/?x=1&amp;AppKey=abc" yields "abc". A pair such as "AppKey=a=b" splits into three parts
        /// and is ignored, and the value is not URL-decoded.
        /// </summary>
        private string GetAuthenticationTokenFromConnection(IWebSocketConnection socketConnection)
        {
            var url = new Uri("http://" + socketConnection.ConnectionInfo.Host + socketConnection.ConnectionInfo.Path);

            this.LogInfo("Extract key from request");

            // Uri.Query keeps its leading '?'. An empty query becomes "", which splits into one
            // empty pair that never matches.
            var query = url.Query.StartsWith("?")
                ? url.Query.Substring(1)
                : url.Query;

            string key = null;
            foreach (var keyValue in query.Split('&'))
            {
                var split = keyValue.Split('=');
                var keyName = split[0];
                if (keyName == "AppKey" && split.Length == 2)
                    key = split[1];
            }
            return key;
        }

        /// <summary>
        /// An exact string comparison with the IPv4 loopback text, so any other address text,
        /// including other loopback forms, is rejected.
        /// </summary>
        private bool ConnectionIsFromLocalhost(IWebSocketConnection socketConnection)
        {
            var localhost = "127.0.0.1";
            if (socketConnection.ConnectionInfo.ClientIpAddress != localhost)
            {
                this.LogInfo(string.Format("Rejecting web socket connection originating from outside: {0}", socketConnection.ConnectionInfo.ClientIpAddress));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks run in this order: key extraction, origin match, validity window, then the demo
        /// or approved branch. Each rejection after extraction raises one event, records a reject
        /// statistic and returns false. The outer catch also covers exceptions thrown by event
        /// handlers, reporting them as a corrupt license.
        /// </summary>
        private bool TryVerifyAuthenticationToken(string authenticationToken, Uri origin, out WebLicense license)
        {
            license = null;
            try
            {
                try
                {
                    // An extraction failure is logged at debug level and returns false without
                    // raising any event or recording a statistic, unlike the later rejections.
                    license = _licenseService.VerifyAndExtractLicenseFromApiKey(authenticationToken);
                }
                catch (Exception e)
                {
                    this.LogDebug("Could not extract license: " + e.Message);
                    return false;
                }

                if (!UriValidator.IsValid(origin, license.AllowedUrl))
                {
                    this.LogInfo(string.Format("Rejecting connection for app {0} with key {1} originating from {2}", license.AppName, license.KeyId, origin.Host));
                    if (OnDisallowedConnect != null)
                        OnDisallowedConnect(this, new ConnectionLicense(license, origin.Host));
                    StatisticRecorder.Record("usages.client.websocket.reject", string.Format("{0}:{1}", license.KeyId, origin.Host));
                    return false;
                }

                // Uses local machine time with exclusive bounds, so a license whose ValidTo equals
                // the current time is rejected.
                var nowMachineTime = DateTime.Now;
                if (!(license.ValidFrom < nowMachineTime && license.ValidTo > nowMachineTime))
                {
                    this.LogInfo(string.Format("Rejecting connection for app {0} with key {1} originating from {2}. license expired.", license.AppName, license.KeyId, origin.Host));
                    if (OnExpiredLicenseConnect != null)
                        OnExpiredLicenseConnect(this, new ConnectionLicense(license, origin.Host));
                    StatisticRecorder.Record("usages.client.websocket.reject", license.KeyId);
                    return false;
                }

                // Demo and regular licenses are both accepted; they differ only in the event
                // raised and the log text.
                if (license.DemoApp)
                {
                    this.LogInfo(string.Format("Allowing connection for demo app {0} with key {1} originating from {2}", license.AppName, license.KeyId, origin.Host));
                    if (OnDemoAppConnect != null)
                        OnDemoAppConnect(this, new ConnectionLicense(license, origin.Host));
                    StatisticRecorder.Record("usages.client.websocket.allow", license.KeyId);
                }
                else
                {
                    this.LogInfo(string.Format("Allowing connection for app {0} with key {1} originating from {2}", license.AppName, license.KeyId, origin.Host));
                    if (OnApprovedConnect != null)
                        OnApprovedConnect(this, new ConnectionLicense(license, origin.Host));
                    StatisticRecorder.Record("usages.client.websocket.allow", license.KeyId);
                }
            }
            catch (Exception exception)
            {
                // Reached, for example, when extraction returns null and license.AllowedUrl then
                // throws. That case is counted as a reject and raises OnCorruptLicenseConnect with
                // the origin host.
                StatisticRecorder.Record("usages.client.websocket.reject", exception.Message);
                this.LogWarning(exception.Message);
                if (OnCorruptLicenseConnect != null)
                    OnCorruptLicenseConnect(this, origin.Host);

                this.LogInfo("Rejected connection.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves instrumentation from the container on each master connection and gives the
        /// agent a JSON serializer built on it.
        /// </summary>
        private void HandleMasterConnection(WebSocketClientConnection connection)
        {
            var instrumentation = Composition.ResolveInstance<IInstrumentation>();
            var masterWebClientAgent = new MasterWebClientAgent(connection, new JsonMessageSerializer(instrumentation), CommandManager, StateManager, _timestamper, _defaultSpaceChanger);
            AddMasterWebClient(masterWebClientAgent);
        }

        /// <summary>
        /// TryAdd leaves an existing entry in place when two agents share a ClientId. The new agent
        /// is still subscribed to ConnectionClosed and announced through OnClientConnected either
        /// way.
        /// </summary>
        private void AddMasterWebClient(MasterWebClientAgent masterWebClientAgent)
        {
            _webClientAgents.TryAdd(masterWebClientAgent.ClientId, masterWebClientAgent);
            masterWebClientAgent.ConnectionClosed += MasterWebClientAgentOnConnectionClosed;
            OnClientConnected(masterWebClientAgent);
        }

        private void HandleSlaveConnection(WebSocketClientConnection connection, ConnectionParameters connectionParams, WebLicense license)
        {
            try
            {
                MasterWebClientAgent targetMasterWebClientAgent;
                // A null or unregistered MasterId sends the slave to the shared placeholder master
                // instead.
                if (connectionParams.MasterId == null || !_webClientAgents.TryGetValue(connectionParams.MasterId, out targetMasterWebClientAgent))
                {
                    if (_openConnectionsMasterWebAgent == null)
                    {
                        // The placeholder has a socketless DummyConnection and a null serializer,
                        // so it is never a real client endpoint.
                        _openConnectionsMasterWebAgent = new MasterWebClientAgent(new DummyConnection(), null, CommandManager, StateManager, _timestamper, _defaultSpaceChanger);
                        AddMasterWebClient(_openConnectionsMasterWebAgent);
                    }
                    targetMasterWebClientAgent = _openConnectionsMasterWebAgent;
                }

                // Success returns here. A false result or an exception falls through to the
                // rejection below, which has its own try so a failure there is only logged.
                if (CreateSlaveConnection(connection, targetMasterWebClientAgent, connectionParams.Token, license))
                    return;
            }
            catch (Exception e)
            {
                this.LogWarning(e.Message);
            }

            try
            {
                RejectSlaveConnection(connection, connectionParams);
            }
            catch (Exception exception)
            {
                this.LogWarning(exception.Message);
            }
        }

        /// <summary>
        /// Short-circuits: a disconnected master, a failed authentication or a refused add each
        /// yields false. Reading .Result blocks the message handler until authentication completes.
        /// </summary>
        private bool CreateSlaveConnection(WebSocketClientConnection connection, MasterWebClientAgent masterWebClientAgent, string token, WebLicense license)
        {
            if (!masterWebClientAgent.IsConnected) return false;
            if (!masterWebClientAgent.AuthenticateConnection(connection, token).Result) return false;
            return masterWebClientAgent.AddSlaveConnection(connection, token, license);
        }

        private void RejectSlaveConnection(WebSocketClientConnection connection, ConnectionParameters connectionParams)
        {
            this.LogInfo(string.Format("Rejecting slave connection: {0} for master: {1} from: {2}", connection.AgentId, connectionParams.MasterId, connection.Origin));
            connection.Initialize();
            connection.Close();
        }

        /// <summary>
        /// Unsubscribes before removing, so the connector no longer holds a handler on an agent
        /// that has closed. The dictionary entry is removed by the agent's ClientId.
        /// </summary>
        private void MasterWebClientAgentOnConnectionClosed(object sender, EventArgs eventArgs)
        {
            var masterWebClientAgent = (MasterWebClientAgent)sender;
            masterWebClientAgent.ConnectionClosed -= MasterWebClientAgentOnConnectionClosed;
            _webClientAgents.Remove(masterWebClientAgent.ClientId);
        }

        /// <summary>
        /// Stops the server first so that no new sockets arrive, then disposes the placeholder
        /// master inside a try because its connection may already be closed. The base cleanup runs
        /// last.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            if (_server != null)
            {
                _server.Dispose();
                _server = null;
            }

            try
            {
                if (_openConnectionsMasterWebAgent != null)
                    _openConnectionsMasterWebAgent.Dispose();
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to close socket, probably closed already. Exception message: " + e.Message);
            }

            base.DisposeManagedResources();
        }

        private void SendInitializationMessage(IWebSocketConnection socketConnection)
        {
            // Each enum listed here becomes a name-to-value table keyed by the type's name inside
            // the message's "constants" object.
            var enumTypes = new Type[]
                              {
                                typeof (FailedActionType),
                                typeof (ActionType),
                                typeof (ActivatableEventType),
                                typeof (EyeTrackingDeviceStatus),
                                typeof (FixationDataEventType),
                                typeof (FixationDataMode),
                                typeof (GazeAwareMode),
                                typeof (GazePointDataMode),
                                typeof (BehaviorType),
                                typeof (BoundsType),
                                typeof (CommandType),
                                typeof (InteractionObjectType),
                                typeof (MaskType),
                                typeof (MessageType),
                                typeof (NotificationType),
                                typeof (PanDirection),
                                typeof (PannableEventType),
                                typeof (PanningProfile),
                                typeof (UserPresence),
                                typeof (RequestType),
                                typeof(WebMessageType),
                                typeof(WebRequestType),
                                typeof(ResultCode)
                              };

            // The public static fields of these types, const fields included, become tables keyed
            // by the type name.
            Type[] constantTypes =
            {
                typeof (Literals),
                typeof (SharedLiterals),
                typeof (InternalLiterals),
                typeof (WebLiterals)
            };

            // The resulting JSON has the shape {"constants": {"timeDiff": ..., "ActionType":
            // {...}, "Literals": {...}, ...}}.
            var message = new InitializationMessage();

            // timeDiff
            message.AddConstant("timeDiff", TimeSyncHelper.GetTimeDiff());

            // enums
            foreach (var enumType in enumTypes)
            {
                message.AddEnum(enumType);
            }

            // constants
            foreach (var constantType in constantTypes)
            {
                message.AddConstants(constantType);
            }

            //Construct the message
            string messageString = message.ToJson();

            //Send to client
            socketConnection.Send(messageString);
        }

        /// <summary>
        /// Collects the tables in _constantsBuilder and wraps them in _messageBuilder under
        /// "constants". ToJson adds that entry on every call, so one instance serves one message.
        /// </summary>
        private class InitializationMessage
        {
            private readonly PropertyBagBuilder _messageBuilder = new PropertyBagBuilder();
            private readonly PropertyBagBuilder _constantsBuilder = new PropertyBagBuilder();

            public void AddEnum(Type enumType)
            {
                string name = enumType.Name;
                IPropertyBag asBag = EnumToBag(enumType);
                _constantsBuilder.Add(name, asBag);
            }

            public void AddConstants(Type constantsType)
            {
                string name = constantsType.Name;
                IPropertyBag asBag = ConstantsToBag(constantsType);
                _constantsBuilder.Add(name, asBag);
            }

            public void AddConstant(string name, Object value)
            {
                _constantsBuilder.Add(name, value);
            }

            public string ToJson()
            {
                _messageBuilder.Add("constants", _constantsBuilder.Build());
                return _messageBuilder.Build().ToJson(false, true, null).ToString();
            }

            private static IPropertyBag ConstantsToBag(Type constantsType)
            {
                var constantsBuilder = new PropertyBagBuilder();
                // Only public static fields are read, and GetValue(null) works because no instance
                // is needed. Properties and non-public members are skipped.
                foreach (FieldInfo field in constantsType.GetFields(BindingFlags.Static | BindingFlags.Public))
                {
                    var value = field.GetValue(null);
                    constantsBuilder.Add(field.Name, value);
                }
                return constantsBuilder.Build();
            }

            private static IPropertyBag EnumToBag(Type enumType)
            {
                var enumBuilder = new PropertyBagBuilder();
                // By name: the enums carry aliases (several names for one value).
                foreach (var name in Enum.GetNames(enumType))
                {
                    enumBuilder.Add(name, Enum.Parse(enumType, name));
                }
                return enumBuilder.Build();
            }
        }

        /// <summary>
        /// Deserialized from the first message body. Token is then overwritten with the socket id,
        /// and SlaveId is not read by this connector.
        /// </summary>
        private class ConnectionParameters
        {
            public string Mode { get; set; }
            public string MasterId { get; set; }
            public string SlaveId { get; set; }
            public string Token { get; set; }
        }

        private static class UriValidator
        {
            /// <summary>
            /// AllowedUrl is a space-separated list. Entries and the origin host are compared in
            /// lower case, and the origin's scheme and port are ignored.
            /// </summary>
            public static bool IsValid(Uri uri, string allowedUrls)
            {
                if (allowedUrls.IsNullOrEmpty()) return false;

                var allowedUrlList =
                  allowedUrls.Split(new[] { ' ' })
                    .Where(url => !url.IsNullOrEmpty())
                    .Select(url => url.ToLower());

                var host = uri.Host.ToLower();
                return allowedUrlList.Any(url =>
                {
                    // "*.example.com" matches example.com itself and any subdomain such as
                    // a.b.example.com. The leading dot in the suffix test keeps badexample.com
                    // out.
                    if (url.StartsWith("*."))
                    {
                        // wildcard
                        var wildcardHost = HostOf(url.Substring(2));
                        return host == wildcardHost || host.EndsWith("." + wildcardHost);
                    }
                    return host == HostOf(url);
                });
            }

            private static string HostOf(string url)
            {
                Uri parsed;
                if (url.Contains("://") && Uri.TryCreate(url, UriKind.Absolute, out parsed))
                    return parsed.Host.ToLower();
                var end = url.IndexOfAny(new[] { '/', ':', '?', '#' });
                return end >= 0 ? url.Substring(0, end) : url;
            }
        }

        /// <summary>
        /// A connection with no socket behind it and the agent id "*". It backs the placeholder
        /// master, and any attempt to send data through it throws NotSupportedException.
        /// </summary>
        private class DummyConnection : ClientConnectionBase
        {
            public DummyConnection()
              : base("*")
            {

            }

            public override void SendData(Stream data)
            {
                throw new NotSupportedException();
            }
        }
    }
}
