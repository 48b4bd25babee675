/*
 * Builds a LowFreqHeadRotationData from a raw behavior event and forwards it, with the interactor
 * id, to the callback supplied at construction. Events without head rotation params return early
 * and produce nothing.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public class LowFreqHeadRotationEventHelper
    {
        #region Properties
        #endregion

        #region Fields
        readonly Action<string, LowFreqHeadRotationData> _nextHeadRotationCallback;
        #endregion

        #region Constructors
        public LowFreqHeadRotationEventHelper(Action<string, LowFreqHeadRotationData> nextHeadRotationCallback)
        {
            _nextHeadRotationCallback = nextHeadRotationCallback;
        }
        #endregion

        #region Events

        #endregion

        #region Methods
        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            Client.LowFreqHeadRotationDataEventParams lowFreqHeadRotationDataEventParams;
            // Any event that is not a head rotation event stops here.
            if ( false == behavior.TryGetLowFreqHeadRotationBehaviorParams(out lowFreqHeadRotationDataEventParams) ) {
                return;
            }

            double engineTimestamp;
            // The return value is ignored, so a failed lookup still leaves engineTimestamp in the
            // sample.
            behavior.TryGetBehaviorEventTimestamp(out engineTimestamp);

            var headRotation = new Vector3(lowFreqHeadRotationDataEventParams.HeadRotationX, lowFreqHeadRotationDataEventParams.HeadRotationY, lowFreqHeadRotationDataEventParams.HeadRotationZ);
            // A nonzero integer flag means a rotation is present; for example 0 gives false and 1
            // gives true.
            LowFreqHeadRotationData newData = new LowFreqHeadRotationData(lowFreqHeadRotationDataEventParams.HasHeadRotation != 0, headRotation, lowFreqHeadRotationDataEventParams.Timestamp, engineTimestamp);
            // A null callback makes the whole conversion have no effect.
            _nextHeadRotationCallback?.Invoke(interactorId, newData);
        }
        #endregion
    }
}
