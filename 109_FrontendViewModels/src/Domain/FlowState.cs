using System;

namespace Frontend.Domain
{
    /// <summary>
    /// One state of the wizard flow: its id, the view model of its page (null for states without a
    /// page) and the transitions that leave it.
    /// </summary>
    public class FlowState
    {
        public string Id { get; set; }

        public Type ViewType { get; set; }

        public FlowTransitionData[] Transitions { get; set; }
    }
}
