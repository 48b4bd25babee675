/*
 * Puts all window agents of one process behind a single interactor agent, and hands membership and
 * registration events to its ProcessAgentProvider. Before a query is handled, every window agent,
 * suspended or not, is told which cached window handles the query covers.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Castle.Core.Internal;
using Tobii.Interaction;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class ProcessAgent : ProviderInteractorAgent<ProcessAgentProvider>
    {
        public ProcessAgent(string id) : base(id, new ProcessAgentProvider(id))
        {
        }

        /// <summary>
        /// All yields true on an empty set, so a process agent with no window agents reports its
        /// snapshots as suspended.
        /// </summary>
        public override bool SnapshotsSuspended => Provider.WindowAgents.All(t => t.IsSuspended);

        public virtual void AddWindowAgent(WindowInteractorAgent windowInteractorAgent)
        {
            Provider.AddWindowAgent(windowInteractorAgent);
        }

        public virtual void RemoveWindowAgent(WindowInteractorAgent windowInteractorAgent)
        {
            Provider.RemoveWindowAgent(windowInteractorAgent);
        }

        public virtual void OnRegistering(int processId)
        {
            Provider.OnRegistering(processId);
        }

        public virtual void OnUnregistering(int processId)
        {
            Provider.OnUnregistering(processId);
        }

        protected override Task PreviewHandleQueryAsync(Query query, CancellationToken cancellationToken)
        {
            // Cached window ids are decimal handle strings, the same form as
            // WindowsCoreInteractor.WindowId; a non-numeric id makes int.Parse throw here.
            var windowIds = query.GetCachedWindowIds().Select(t => new System.IntPtr(int.Parse(t))).ToList();
            Provider.WindowAgents.ForEach(t => t.OnQuery(windowIds));

            return Task.FromResult(0);
        }
    }
}
