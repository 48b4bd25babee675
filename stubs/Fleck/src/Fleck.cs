// Stands in for the Fleck websocket server library (not served): the members the brokering part (121) calls.
// The protocol work (handshake, TLS, framing) is done by websocket-sharp.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }

    public static class FleckLog
    {
        public static Action<LogLevel, string, Exception> LogAction = (level, message, ex) => { };
    }

    public interface IWebSocketConnectionInfo
    {
        Guid Id { get; }
        string Origin { get; }
        string Host { get; }
        string Path { get; }
        string ClientIpAddress { get; }
    }

    public interface IWebSocketConnection
    {
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        Action<Exception> OnError { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        Task Send(string message);
        void Close();
    }

    public interface IWebSocketServer : IDisposable
    {
        void Start(Action<IWebSocketConnection> config);
    }

    /// <summary>
    /// Listens on the location's address ("ws://" or, with <see cref="Certificate"/>, "wss://") and the given port;
    /// every accepted connection is handed to the configuration action before its first message.
    /// </summary>
    public class WebSocketServer : IWebSocketServer
    {
        private readonly int _port;
        private readonly Uri _location;
        private WebSocketSharp.Server.WebSocketServer _server;

        public WebSocketServer(int port, string location)
        {
            _port = port;
            _location = new Uri(location);
        }

        public X509Certificate2 Certificate { get; set; }

        public void Start(Action<IWebSocketConnection> config)
        {
            bool secure = _location.Scheme == "wss";
            _server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(_location.Host), _port, secure);
            if (secure)
            {
                _server.SslConfiguration.ServerCertificate = Certificate;
            }

            _server.Log.Output = (data, file) => FleckLog.LogAction(
                data.Level >= WebSocketSharp.LogLevel.Error ? LogLevel.Error : data.Level == WebSocketSharp.LogLevel.Warn ? LogLevel.Warn : LogLevel.Debug,
                data.Message, null);
            _server.AddWebSocketService("/", () => new Behavior(config));
            _server.Start();
        }

        public void Dispose()
        {
            _server?.Stop();
            _server = null;
        }

        private sealed class Connection : IWebSocketConnection, IWebSocketConnectionInfo
        {
            private readonly Behavior _behavior;

            public Connection(Behavior behavior)
            {
                _behavior = behavior;
            }

            public Action OnClose { get; set; } = () => { };
            public Action<string> OnMessage { get; set; } = message => { };
            public Action<Exception> OnError { get; set; } = ex => { };

            public IWebSocketConnectionInfo ConnectionInfo => this;
            public Guid Id { get; } = Guid.NewGuid();
            public string Origin => _behavior.Context.Origin;
            public string Host => _behavior.Context.Host;
            public string Path => _behavior.Context.RequestUri.PathAndQuery;
            public string ClientIpAddress => _behavior.Context.UserEndPoint.Address.ToString();

            public Task Send(string message) => _behavior.SendText(message);

            public void Close()
            {
                _behavior.Context.WebSocket.CloseAsync();
            }
        }

        private sealed class Behavior : WebSocketBehavior
        {
            private readonly Action<IWebSocketConnection> _config;
            private Connection _connection;

            public Behavior(Action<IWebSocketConnection> config)
            {
                _config = config;
            }

            public Task SendText(string message)
            {
                var completion = new TaskCompletionSource<bool>();
                SendAsync(message, completion.SetResult);
                return completion.Task;
            }

            protected override void OnOpen()
            {
                _connection = new Connection(this);
                _config(_connection);
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    _connection.OnMessage?.Invoke(e.Data);
                }
            }

            protected override void OnClose(CloseEventArgs e)
            {
                _connection?.OnClose?.Invoke();
            }

            protected override void OnError(ErrorEventArgs e)
            {
                _connection?.OnError?.Invoke(e.Exception);
            }
        }
    }
}
