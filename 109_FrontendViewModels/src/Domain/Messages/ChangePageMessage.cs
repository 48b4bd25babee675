using System.Collections.Generic;
using Frontend.VisualFlow;

namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Asks the shell to follow a transition of the current state, with optional arguments for the
    /// next page.
    /// </summary>
    public class ChangePageMessage
    {
        public ChangePageMessage(StateTransition transition, params KeyValuePair<string, object>[] args)
        {
            Transition = transition;
            Args = args;
        }

        public StateTransition Transition { get; }

        public KeyValuePair<string, object>[] Args { get; }
    }
}
