using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Publishes the user's presence as the "userPresence" state whenever it changes.
    /// </summary>
    class PresenceDataDirector : LeafNode<TimestampedPresenceData>, IStateProvider
    {
        private readonly IStateManager _stateManager;
        private UserPresence _presence = UserPresence.Unknown;

        public PresenceDataDirector(IStateManager stateManager)
        {
            _stateManager = stateManager;
            _stateManager.SetState(StateBag.CreateForValue(StatePaths.UserPresence, _presence));
        }

        public override void OnDataReceived(TimestampedPresenceData data)
        {
            if (data.Data == _presence)
            {
                return;
            }

            _presence = data.Data;
            _stateManager.SetState(StateBag.CreateForValue(StatePaths.UserPresence, _presence));
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            if (pathToState.Equals((PropertyPath)StatePaths.UserPresence))
            {
                return Task.FromResult((IStateBag)StateBag.CreateForValue(StatePaths.UserPresence, _presence));
            }

            return Task.FromResult((IStateBag)null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths => new List<PropertyPath> { StatePaths.UserPresence };
    }
}
