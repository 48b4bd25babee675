using System;
using Tobii.Interaction.Client;

namespace Tobii.Interaction.Client.Base
{
    /// <summary>
    /// Decodes a gaze point event behavior and hands the sample to the callback.
    /// </summary>
    public class GazePointDataEventHelper
    {
        private readonly Action<string, GazePointData> _nextGazePointCallback;

        public GazePointDataEventHelper(Action<string, GazePointData> nextGazePointCallback)
        {
            _nextGazePointCallback = nextGazePointCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            GazePointDataEventParams eventParams;
            if (!behavior.TryGetGazePointDataEventParams(out eventParams))
            {
                return;
            }

            double engineTimestamp;
            behavior.TryGetBehaviorEventTimestamp(out engineTimestamp);
            _nextGazePointCallback?.Invoke(interactorId, new GazePointData(eventParams.X, eventParams.Y, eventParams.Timestamp, engineTimestamp));
        }
    }
}
