using System;
using Tobii.Interaction.Client;

namespace Tobii.Interaction.Client.Base
{
    /// <summary>
    /// Decodes an eye position event behavior and hands both eyes' positions to the callback.
    /// </summary>
    public class EyePositionEventHelper
    {
        private readonly Action<string, EyePositionData> _nextEyePositionCallback;

        public EyePositionEventHelper(Action<string, EyePositionData> nextEyePositionCallback)
        {
            _nextEyePositionCallback = nextEyePositionCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            EyePositionDataEventParams p;
            if (!behavior.TryGetEyePositionDataEventParams(out p))
            {
                return;
            }

            double engineTimestamp;
            behavior.TryGetBehaviorEventTimestamp(out engineTimestamp);
            var data = new EyePositionData(p.HasLeftEyePosition != 0, p.HasRightEyePosition != 0,
                new Vector3(p.LeftEyeX, p.LeftEyeY, p.LeftEyeZ), new Vector3(p.LeftEyeXNormalized, p.LeftEyeYNormalized, p.LeftEyeZNormalized),
                new Vector3(p.RightEyeX, p.RightEyeY, p.RightEyeZ), new Vector3(p.RightEyeXNormalized, p.RightEyeYNormalized, p.RightEyeZNormalized),
                p.Timestamp, engineTimestamp);
            _nextEyePositionCallback?.Invoke(interactorId, data);
        }
    }
}
