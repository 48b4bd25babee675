/*
 * Mirrors the interaction context's connection state as a bool and raises ConnectionStateChanged
 * only when that value flips. The constructor subscribes first and then seeds the backing field
 * directly, so the initial value raises no event.
 */
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    public class ConnectionStateProvider : IConnectionStateProvider
    {
        private readonly IContext _context;
        private bool _connected;

        public bool Connected
        {
            get => _connected;
            private set
            {
                if (_connected == value)
                {
                    return;
                }

                _connected = value;
                // The event arguments are null rather than EventArgs.Empty, so handlers must not
                // dereference them.
                ConnectionStateChanged?.Invoke(this, null);
            }
        }

        public event System.EventHandler ConnectionStateChanged;

        public ConnectionStateProvider(IContext context)
        {
            _context = context;
            _context.ConnectionStateChanged += ContextOnConnectionStateChanged;
            _connected = _context.ConnectionState == ConnectionState.Connected;
        }

        private void ContextOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Every state other than Connected counts as disconnected.
            Connected = e.State == ConnectionState.Connected;
        }
    }
}
