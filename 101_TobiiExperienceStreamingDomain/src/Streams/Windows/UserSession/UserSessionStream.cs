/*
 * Turns session activity events from a session watcher into UserSessionData messages. It
 * subscribes to the watcher's event when the first receiver attaches, and unsubscribes when the
 * last receiver detaches or on Dispose. Each event sends a new message with Active or Inactive
 * status.
 */
using System;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession
{
    internal sealed class UserSessionStream : IStream<UserSessionData>, IDisposable
    {
        private readonly OutboundEndpoint<UserSessionData> _outbound = new OutboundEndpoint<UserSessionData>();

        private readonly ISessionWatcher _sessionWatcher;

        public IPublisher<UserSessionData> Publisher => _outbound;

        public UserSessionStream(
            ISessionWatcher sessionWatcher
        )
        {
            _sessionWatcher = sessionWatcher;
            // The async lambda contains no await, so Start runs synchronously and the returned
            // task is already complete.
            _outbound.OnFirstReceiverAttached += async (_, _) => Start();
            _outbound.OnLastReceiverDetached += (_, _) => Stop();
        }

        private void Start()
        {
            this.LogDebug("Starting user session stream");
            _sessionWatcher.SessionIsActiveChanged += OnSessionActive;
        }

        private void Stop()
        {
            this.LogDebug("Stopping user session stream");
            _sessionWatcher.SessionIsActiveChanged -= OnSessionActive;
        }

        /// <summary>
        /// As an async void event handler, nothing awaits it, so exceptions from the send are
        /// caught and logged here.
        /// </summary>
        private async void OnSessionActive(object sender, bool active)
        {
            try
            {
                var status = active ? UsersSessionStatus.Active : UsersSessionStatus.Inactive;
                await _outbound.Send(new UserSessionData { Status = status });
            }
            catch (Exception e)
            {
                this.LogDebug($"Send error: {e.Message}", e);
            }
        }

        public void Dispose()
        {
            // Removing a handler that is not subscribed is a no-op for a C# event, so Dispose
            // after Stop is harmless.
            Stop();
        }
    }
}
