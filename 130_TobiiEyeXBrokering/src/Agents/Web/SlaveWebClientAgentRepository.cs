/*
 * Holds the slave web agents of one master agent. Each slave's updated interactor snapshot goes to
 * the master before the base repository sees it. A slave subscribes to ConnectionClosed when
 * added; its handler unsubscribes and removes the slave by ClientId.
 */
using System.Linq;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class SlaveWebClientAgentRepository : AgentRepository<SlaveWebClientAgent>
    {
        private readonly MasterWebClientAgent _master;

        public SlaveWebClientAgentRepository(MasterWebClientAgent master)
        {
            _master = master;
        }

        public bool HasActiveSlaves()
        {
            // False when the repository is empty; true as soon as one slave is active.
            return Agents.Any(agent => agent.IsActive);
        }

        public void CloseAllSlaveConnections()
        {
            // Enumerates under AgentsLock, the lock the base repository exposes for its
            // collection.
            lock (AgentsLock)
            {
                foreach (var slave in Agents)
                {
                    slave.Close();
                }
            }
        }

        protected override void OnInteractorsUpdated(SlaveWebClientAgent slave, ISnapshot snapshot)
        {
            // The master handles the snapshot before the base notification runs.
            _master.HandleSlaveSnapshot(slave, snapshot);

            base.OnInteractorsUpdated(slave, snapshot);
        }

        protected override void OnAgentAdded(string slaveId, SlaveWebClientAgent slave)
        {
            slave.ConnectionClosed += SlaveOnConnectionClosed;
            this.LogInfo($"Added Web slave connection: {slaveId} to Web master connection: {_master.ClientId}");
        }

        protected override void OnAgentRemoved(string slaveId, SlaveWebClientAgent slave)
        {
            this.LogInfo($"Removed Web slave connection: {slaveId} from Web master connection: {_master.ClientId}");
        }

        private void SlaveOnConnectionClosed(object sender, System.EventArgs eventArgs)
        {
            var slave = (SlaveWebClientAgent)sender;
            // Unsubscribing before removal leaves no handler attached to a removed agent.
            slave.ConnectionClosed -= SlaveOnConnectionClosed;
            RemoveAgent(slave.ClientId);
        }
    }
}
