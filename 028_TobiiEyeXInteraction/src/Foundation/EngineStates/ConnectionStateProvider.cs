/*
 * Mirrors the interaction context's connection state as a boolean and raises
 * ConnectionStateChanged only when that boolean flips.
 */
using System;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.EngineStates
{
    public class ConnectionStateProvider : IConnectionStateProvider
    {
        private readonly IContext _context;
        private bool _connected;

        public ConnectionStateProvider(IContext context)
        {
            _context = context;
            _context.ConnectionStateChanged += ContextOnConnectionStateChanged;
            // The initial value is read directly and raises no event; the handler is attached just
            // before the read.
            _connected = _context.ConnectionState == ConnectionState.Connected;
        }

        public event EventHandler ConnectionStateChanged;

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
                // Raised with null event args, not EventArgs.Empty.
                ConnectionStateChanged?.Invoke(this, null);
            }
        }

        private void ContextOnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            // Any state other than Connected maps to false, so a move between two non-connected
            // states fires nothing.
            Connected = e.State == ConnectionState.Connected;
        }
    }
}
