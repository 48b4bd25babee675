/*
 * Converts a raw engine behavior event into LowFreqHeadPoseData and hands it, with the interactor
 * id, to the callback given at construction. Events without low-frequency head-pose parameters are
 * dropped before any work is done.
 */
using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public class LowFreqHeadPoseEventHelper
    {
        private readonly Action<string, LowFreqHeadPoseData> _nextHeadPositionCallback;

        public LowFreqHeadPoseEventHelper(Action<string, LowFreqHeadPoseData> nextHeadPositionCallback)
        {
            _nextHeadPositionCallback = nextHeadPositionCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            LowFreqHeadPoseDataEventParams lowFreqHeadPoseParams;
            // Other behavior kinds reaching this helper are ignored, so the callback fires only
            // for low-frequency head-pose events.
            if (!behavior.TryGetLowFreqHeadPoseBehaviorParams(out lowFreqHeadPoseParams))
            {
                return;
            }

            double behaviorEventTimestamp;
            // Only the out value is used; the call's return value does not gate the event.
            behavior.TryGetBehaviorEventTimestamp(out behaviorEventTimestamp);

            var headPosition = new Vector3(lowFreqHeadPoseParams.HeadPositionX,
                                            lowFreqHeadPoseParams.HeadPositionY,
                                            lowFreqHeadPoseParams.HeadPositionZ);
            var headRotation = new Vector3(lowFreqHeadPoseParams.HeadRotationX,
                                            lowFreqHeadPoseParams.HeadRotationY,
                                            lowFreqHeadPoseParams.HeadRotationZ);

            // Presence flags arrive as integers and any nonzero value means present, so
            // HasRotationY of 1 gives true and 0 gives false. The first timestamp comes from the
            // parameters, the engine timestamp from the behavior.
            var eventData = new LowFreqHeadPoseData(lowFreqHeadPoseParams.HasPosition != 0,
                                         headPosition,
                                         new HeadPoseHasRotation(lowFreqHeadPoseParams.HasRotationX != 0,
                                                              lowFreqHeadPoseParams.HasRotationY != 0,
                                                              lowFreqHeadPoseParams.HasRotationZ != 0), 
                                         headRotation, 
                                         lowFreqHeadPoseParams.Timestamp, 
										 behaviorEventTimestamp);

            // With a null callback the built data is discarded without error.
            _nextHeadPositionCallback?.Invoke(interactorId, eventData);
        }
    }
}
