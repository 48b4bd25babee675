/*
 * Keeps the slave web agents that belong to one master agent. Each slave's updated snapshot goes
 * to the master before the base handling. A slave is dropped from the collection once its
 * connection closes.
 */
using System;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Framework;
using Tobii.Experience.Logging.Abstractions;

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
            // False when the repository holds no agents.
            return Agents.Any(agent => agent.IsActive);
        }

        public void CloseAllSlaveConnections()
        {
            lock (AgentsLock)
                foreach (var slave in Agents)
                    slave.Close();
        }

        protected override void OnInteractorsUpdated(SlaveWebClientAgent slave, ISnapshot snapshot)
        {
            // The master sees the snapshot before the base repository processing runs.
            _master.HandleSlaveSnapshot(slave, snapshot);
            base.OnInteractorsUpdated(slave, snapshot);
        }

        protected override void OnAgentAdded(string slaveId, SlaveWebClientAgent slave)
        {
            // Subscribing here is what lets a closed connection remove its slave.
            slave.ConnectionClosed += SlaveOnConnectionClosed;
            this.LogInfo(String.Format("Added Web slave connection: {0} to Web master connection: {1}", slaveId, _master.ClientId));
        }

        protected override void OnAgentRemoved(string slaveId, SlaveWebClientAgent slave)
        {
            this.LogInfo(String.Format("Removed Web slave connection: {0} from Web master connection: {1}", slaveId, _master.ClientId));
        }

        private void SlaveOnConnectionClosed(object sender, EventArgs eventArgs)
        {
            var slave = (SlaveWebClientAgent) sender;
            // Unsubscribes before removal, so the closed slave no longer points at this
            // repository's handler.
            slave.ConnectionClosed -= SlaveOnConnectionClosed;
            RemoveAgent(slave.ClientId);
        }
    }
}
