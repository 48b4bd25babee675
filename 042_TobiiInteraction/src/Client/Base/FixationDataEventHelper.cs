using System;
using Tobii.Interaction.Client;

namespace Tobii.Interaction.Client.Base
{
    /// <summary>
    /// Decodes a fixation event behavior and hands the fixation data to the callback.
    /// </summary>
    public class FixationDataEventHelper
    {
        private readonly Action<string, FixationData> _nextFixationCallback;

        public FixationDataEventHelper(Action<string, FixationData> nextFixationCallback)
        {
            _nextFixationCallback = nextFixationCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            FixationDataEventParams eventParams;
            if (!behavior.TryGetFixationDataEventParams(out eventParams))
            {
                return;
            }

            double engineTimestamp;
            behavior.TryGetBehaviorEventTimestamp(out engineTimestamp);
            _nextFixationCallback?.Invoke(interactorId, new FixationData(eventParams.FixationDataMode, eventParams.EventType, eventParams.X, eventParams.Y, eventParams.Timestamp, engineTimestamp));
        }
    }
}
