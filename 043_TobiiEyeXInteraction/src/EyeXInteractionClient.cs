/*
 * Hosts the interaction agent on the engine connection. Init must be called after construction: it
 * hooks the state event, creates the host identified by this process's id, wakes the engine when
 * no process of that name runs, then enables the connection. Disposal releases the host before
 * shutting down the context, logging rather than propagating failures.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Interaction
{
    public class EyeXInteractionClient : DisposableBase
    {
        private readonly EyeXInteractionAgent _agent;
        private IContext _context;
        private InteractionAgentHost _agentHost;

        public EyeXInteractionClient(EyeXInteractionAgent agent, IContext context)
        {
            _agent = agent;
            _context = context;
        }

        public void Init()
        {
            _context.ConnectionStateChanged += Context_ConnectionStateChanged;
            _agentHost = new InteractionAgentHost(_context, _agent, Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
            // Checks only by process name; the wake attempt is skipped when any matching process
            // exists.
            if (!Process.GetProcessesByName("Tobii.EyeX.Engine").Any())
            {
                EyeXUtils.TryWakeEngine();
            }
            _context.EnableConnection();
        }

        protected override void DisposeManagedResources()
        {
            if (_agentHost != null)
            {
                try
                {
                    _agentHost.Dispose();
                }
                catch (Exception e)
                {
                    this.LogError("Error when disposing agent host", e);
                }
                // Cleared even when disposal threw, so a second dispose skips this block.
                _agentHost = null;
            }
            if (_context != null)
            {
                try
                {
                    _context.Shutdown(1000, true);
                    _context.Dispose();
                }
                catch (Exception e)
                {
                    this.LogError("Error when disposing context", e);
                }
                // The context is cleared whether shutdown or dispose failed, so it is not released
                // twice here.
                _context = null;
            }

            base.DisposeManagedResources();
        }

        private void Context_ConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
        }
    }
}
