using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Configuration.InteractionEngine
{
    /// <summary>
    /// Used to asynchronously request interaction engine connection with a timeout.
    /// Any relevant external states should be updated before attempting to request connection.
    /// See <see cref="TryEnableConnection"/> for details.
    /// </summary>
    public class InteractionEngineConnector : DisposableBase
    {
        private readonly IContext _context;
        private readonly int _timeoutMS;
        private CancellationTokenSource _waitForEngineConnectionCts;
        private CancellationTokenRegistration? _cancellationTokenRegistration = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="context"></param>
        /// <param name="timeoutMS"></param>
        public InteractionEngineConnector(IContext context, int timeoutMS)
        {
            _context = context;
            _timeoutMS = timeoutMS;
            _waitForEngineConnectionCts = new CancellationTokenSource();
        }

        /// <summary>
        /// Attempts to enable connection to the engine. Returns true on success. False on timeout <see cref="_timeoutMS"/> or errors while connecting.
        /// Any relevant external states should be updated before attempting to request connection or the connection might fail due to not deactivating any invalid states.
        /// For instance if this is called while the calibration process is active this should be canceled before calling this.
        /// </summary>
        /// <returns></returns>
        public Task<bool> TryEnableConnection(CancellationToken? token = null)
        {
            // When already connected, the method returns at once without enabling or registering
            // anything.
            if (_context.ConnectionState == ConnectionState.Connected)
            {
                return Task.FromResult(true);
            }

            if (_waitForEngineConnectionCts.IsCancellationRequested)
            {
                _waitForEngineConnectionCts.Dispose();
                _waitForEngineConnectionCts = new CancellationTokenSource();
            }

            // A caller token cancels the shared source; ObjectDisposedException is ignored because
            // the source may already be disposed by the time the token fires.
            _cancellationTokenRegistration?.Dispose();
            _cancellationTokenRegistration = token?.Register(() =>
            {
                try
                {
                    _waitForEngineConnectionCts.Cancel();
                }
                catch (ObjectDisposedException)
                {
                    // ignored
                }
            });

            // The timeout and the caller token both end in the same cancellation, which completes
            // the task with false.
            _waitForEngineConnectionCts?.CancelAfter(_timeoutMS);

            // The source is shared by calls until it is cancelled or times out; the next call then
            // starts with a fresh source.
            var tcs = new TaskCompletionSource<bool>(false);

            _waitForEngineConnectionCts.Token.Register(() =>
            {
                tcs.TrySetResult(false);
            });
            
            // Only the Connected state completes the task; any other state change is ignored until
            // the timeout.
            EventHandler<ConnectionStateChangedEventArgs> connectionStateChanged = (sender, args) =>
            {
                if (args.State == ConnectionState.Connected)
                {
                    tcs.TrySetResult(true);
                }
            };
            // The handler is subscribed before EnableConnection, so a state change raised during
            // that call is not missed.
            _context.ConnectionStateChanged += connectionStateChanged;
            _context.EnableConnection();

            // The handler is unsubscribed whichever way the task ends: connected, timed out or
            // cancelled.
            tcs.Task.ContinueWith(t =>
            {
                _context.ConnectionStateChanged -= connectionStateChanged;
            });

            return tcs.Task;
        }

        protected override void Dispose(bool isDisposingManagedResources)
        {
            if (isDisposingManagedResources)
            {
                // Disposing the registration first stops a late caller cancellation from reaching
                // the source that is disposed next.
                _cancellationTokenRegistration?.Dispose();

                _waitForEngineConnectionCts?.Dispose();
            }
        }
    }
}
