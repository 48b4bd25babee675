/*
 * Keeps the connected diagnostics clients by client id and passes world and query events on to
 * them. Each added client is given the shared world and shotgun info providers. Queries from the
 * world info provider's Query2 event and calls to NotifyWorldUpdated are forwarded to every
 * registered client.
 */
using System.Collections.Generic;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

#pragma warning disable 1591

namespace Tobii.EyeX.Brokering.Diagnostics
{
    public class DiagnosticsClientManager : DisposableBase, IDiagnosticsManager
    {
        private readonly IWorldInfoProvider _worldInfoProvider;

        private readonly IShotgunInfoProvider _shotgunInfoProvider;
        private readonly object _clientsLock = new object();
        private readonly Dictionary<string, DiagnosticsClient> _clients = new Dictionary<string, DiagnosticsClient>();

        public DiagnosticsClientManager(IWorldInfoProvider worldInfoProvider, IShotgunInfoProvider shotgunInfoProvider)
        {
            _worldInfoProvider = worldInfoProvider;
            // The subscription starts in the constructor, so queries are forwarded from then on,
            // even while no clients are registered.
            _worldInfoProvider.Query2 += WorldInfoProviderOnQuery;

            _shotgunInfoProvider = shotgunInfoProvider;
        }

        public void AddClient(DiagnosticsClient client)
        {
            client.WorldInfoProvider = _worldInfoProvider;
            client.ShotgunInfoProvider = _shotgunInfoProvider;
            lock (_clientsLock)
            {
                // Dictionary.Add throws ArgumentException if a client with the same ClientId is
                // already registered.
                _clients.Add(client.ClientId, client);
            }
        }

        public DiagnosticsClient RemoveClient(string clientId)
        {
            DiagnosticsClient value;
            lock (_clientsLock)
            {
                _clients.TryConsumeValue(clientId, out value);
            }

            return value;
        }

        public void NotifyWorldUpdated()
        {
            // Notifications are sent while the lock is held. AddClient and RemoveClient therefore
            // wait until every client has been notified, and the dictionary never changes during
            // enumeration.
            lock (_clientsLock)
            {
                foreach (var diagnosticsClient in _clients.Values)
                {
                    diagnosticsClient.NotifyWorldUpdated();
                }
            }
        }

        private void WorldInfoProviderOnQuery(object sender, QueryInfoEventArgs args)
        {
            lock (_clientsLock)
            {
                foreach (var diagnosticsClient in _clients.Values)
                {
                    diagnosticsClient.NotifyQuery(args.Query, args.QueryType);
                }
            }
        }
    }
}
