/*
 * Pairs an internal action type with the timestamp at which it was recorded.
 */
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Server.Common
{
    public class TimestampedInternalInteractionMode : TimestampedData<InternalActionType>
    {
        public TimestampedInternalInteractionMode(double timestamp, InternalActionType actionType)
        {
            Timestamp = timestamp;
            Data = actionType;
        }
    }
}
