/*
 * Exposes the broker's AgentQuerySubscritionIds as state under the single path "clientlist". Any
 * other path yields a completed task with a null bag.
 */
namespace Tobii.EyeX.Brokering
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using Agents;
    using Framework.States;

    public sealed class ClientsStateProvider : IStateProvider, IStateGetter
    {
        #region Private Members ###################################################################

        /// <summary>
        /// GetState compares by the Path string, so any PropertyPath with the same text matches.
        /// </summary>
        private static readonly PropertyPath ClientListPath = new PropertyPath("clientlist");

        private readonly ClientAgentBroker _clientAgentBroker;
        /// <summary>
        /// Holds only ClientListPath and is returned as ProvidesPaths.
        /// </summary>
        private readonly ConcurrentBag<PropertyPath> _providesPaths = new ConcurrentBag<PropertyPath>
        {
            ClientListPath
        };

        #endregion

        #region Constructors, Initializers & Destructors ##########################################

        public ClientsStateProvider(ClientAgentBroker clientAgentBroker)
        {
            _clientAgentBroker = clientAgentBroker;
        }

        #endregion

        #region Public Methods & Events ###########################################################

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            if (pathToState.Path == ClientListPath.Path)
            {
                // The value is read from the broker on each call, not cached here.
                return Task.FromResult<IStateBag>(StateBag.CreateForValue(ClientListPath, _clientAgentBroker.AgentQuerySubscritionIds));
            }

            return Task.FromResult<IStateBag>(null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths { get { return _providesPaths; } }

        #endregion
    }
}
