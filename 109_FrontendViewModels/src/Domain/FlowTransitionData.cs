using System.Collections.Generic;
using Frontend.VisualFlow;

namespace Frontend.Domain
{
    /// <summary>
    /// A transition out of a flow state. A value type, so a lookup that finds none gives a default
    /// with a null target.
    /// </summary>
    public struct FlowTransitionData
    {
        public FlowTransitionData(StateTransition transitionId, string targetStateId, params KeyValuePair<string, object>[] args)
        {
            TransitionId = transitionId;
            TargetStateId = targetStateId;
            Args = args;
        }

        public StateTransition TransitionId { get; }

        public string TargetStateId { get; }

        public KeyValuePair<string, object>[] Args { get; }
    }
}
