/*
 * Turns an interactor event into HeadPoseData and passes it, together with the interactor id, to
 * the callback given at construction. Events that carry no head-pose parameters are ignored.
 */
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Client.Base;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class HeadPoseEventHelper
    {
        private readonly Action<string, HeadPoseData> _nextHeadPositionCallback;

        public HeadPoseEventHelper(Action<string, HeadPoseData> nextHeadPositionCallback)
        {
            _nextHeadPositionCallback = nextHeadPositionCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            if (!behavior.TryGetHeadPositionBehaviorParams(out HeadPoseDataEventParams eventParams))
            {
                return;
            }

            // The behavior event timestamp becomes EngineTimestamp, while Timestamp comes from
            // eventParams. The Try result is not consulted.
            behavior.TryGetBehaviorEventTimestamp(out double timestamp);
            var headPosition = new Vector3(eventParams.HeadPositionX, eventParams.HeadPositionY, eventParams.HeadPositionZ);
            var headRotation = new Vector3(eventParams.HeadRotationX, eventParams.HeadRotationY, eventParams.HeadRotationZ);
            // The numeric flags count as present for any non-zero value; for example, 2 is read as
            // true.
            var hasRotation = new HeadPoseHasRotation(eventParams.HasRotationX != 0, eventParams.HasRotationY != 0, eventParams.HasRotationZ != 0);
            var data = new HeadPoseData(eventParams.HasPosition != 0, headPosition, hasRotation, headRotation, eventParams.Timestamp, timestamp);
            // The null-conditional call turns a null callback into a no-op instead of an
            // exception.
            _nextHeadPositionCallback?.Invoke(interactorId, data);
        }
    }
}
