using System.Collections.Generic;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
    /// <summary>
    /// Pairs an event payload with the interactors it is addressed to.
    /// </summary>
    class InteractionEventData<T>
    {
        public InteractionEventData(IEnumerable<IInteractor> recipients, T eventData)
        {
            Recipients = recipients;
            EventData = eventData;
        }

        /// <summary> The recipients which should receive this interaction event. </summary>
        public IEnumerable<IInteractor> Recipients { get; private set; }

        /// <summary> The event payload. </summary>
        public T EventData { get; private set; }
    }
}
