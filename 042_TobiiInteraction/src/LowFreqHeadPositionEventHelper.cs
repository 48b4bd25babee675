/*
 * Converts a raw behavior event into a LowFreqHeadPositionData and passes it, with the interactor
 * id, to the callback given at construction. An event with no head position params is dropped, and
 * no callback is made for it.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    public class LowFreqHeadPositionEventHelper
    {
        #region Properties
        #endregion

        #region Fields
        readonly Action<string, LowFreqHeadPositionData> _nextHeadPositionCallback;
        #endregion

        #region Constructors
        public LowFreqHeadPositionEventHelper(Action<string, LowFreqHeadPositionData> nextHeadPositionCallback)
        {
            _nextHeadPositionCallback = nextHeadPositionCallback;
        }
        #endregion

        #region Events

        #endregion

        #region Methods
        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            Client.LowFreqHeadPositionDataEventParams lowFreqHeadPositionDataEventParams;
            // Events of other behavior types fail this lookup and end here.
            if ( false == behavior.TryGetLowFreqHeadPositionBehaviorParams(out lowFreqHeadPositionDataEventParams) ) {
                return;
            }

            double engineTimestamp;
            // The result is not checked, so engineTimestamp is used with whatever value this call
            // left in it.
            behavior.TryGetBehaviorEventTimestamp(out engineTimestamp);

            var headPosition = new Vector3(lowFreqHeadPositionDataEventParams.HeadPositionX, lowFreqHeadPositionDataEventParams.HeadPositionY, lowFreqHeadPositionDataEventParams.HeadPositionZ);
            // The incoming flag is an integer, and any nonzero value counts as having a position:
            // 1 or 2 give true, 0 gives false.
            LowFreqHeadPositionData newData = new LowFreqHeadPositionData(lowFreqHeadPositionDataEventParams.HasHeadPosition != 0 ? true : false, headPosition, lowFreqHeadPositionDataEventParams.Timestamp, engineTimestamp);
            // With a null callback, the sample is built and then discarded.
            _nextHeadPositionCallback?.Invoke(interactorId, newData);
        }
        #endregion
    }
}
