/*
 * Adapts one Fleck WebSocket connection to the broker's ClientConnectionBase so it can be used
 * like any other client connection. The constructor records the origin and attaches handlers to
 * the socket. Each incoming text frame is turned into a stream and handed to OnMessageReceived,
 * and outgoing streams are read as text and sent as one frame. Socket close and socket error both
 * end in Close.
 */
using System;
using System.IO;
using Fleck;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Communication.WebSockets
{
  /// <summary>
  /// Represents a connection to a single secondary interaction client.
  /// </summary>
  public class WebSocketClientConnection : ClientConnectionBase
  {
    private IWebSocketConnection _socketConnection;

    public WebSocketClientConnection(string agentId, IWebSocketConnection socketConnection)
      : base(agentId)
    {
      this.Origin = socketConnection.ConnectionInfo != null && socketConnection.ConnectionInfo.Origin != null && socketConnection.ConnectionInfo.Origin != "null"
        ? new Uri(socketConnection.ConnectionInfo.Origin)
        : new Uri("http://localhost");
      this._socketConnection = socketConnection;
      this._socketConnection.OnMessage = new Action<string>(this.SocketOnMessage);
      this._socketConnection.OnClose = new Action(this.SocketOnClose);
      this._socketConnection.OnError += new Action<Exception>(this.SocketOnError);
    }

    public string ClientIpAddress => this._socketConnection.ConnectionInfo.ClientIpAddress;

    public Uri Origin { get; private set; }

    public override void SendData(Stream data)
    {
      if (!this.IsConnected)
      {
        return;
      }

      // The whole stream, from its current position, becomes one text frame because the socket is
      // only sent strings.
      string str = new StreamReader(data).ReadToEnd();

      try
      {
        this._socketConnection.Send(str);
      }
      catch (Exception ex)
      {
        // A failed send is logged rather than thrown, so a socket closing during a write does not
        // surface to the sender.
        this.LogWarning(
          "Failed to write on websocket connection (it may have been shut down but not handled yet, so this is probably all right)",
          ex);
      }
    }

    protected override void OnClose()
    {
      try
      {
        if (this._socketConnection != null)
        {
          this._socketConnection.Close();
          // Nulling the field after closing means a second OnClose skips the socket close and only
          // runs the base logic.
          this._socketConnection = null;
        }
      }
      catch (Exception ex)
      {
        this.LogWarning("Error while closing connection", ex);
      }

      base.OnClose();
    }

    private void SocketOnMessage(string message)
    {
      Stream data = message.ToStream();
      this.OnMessageReceived(data);
    }

    private void SocketOnError(Exception ex)
    {
      this.LogWarning("Socket error", ex);
      // A socket error is handled exactly like a close.
      this.Close();
    }

    private void SocketOnClose()
    {
      this.LogInfo("Closing connection", (Exception) null);
      this.Close();
    }
  }
}
