/*
 * Wraps an InteractionModeCommand together with its timestamp, setting both inherited properties
 * in the constructor.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;

namespace Tobii.EyeX.Core
{
    internal class TimestampedInteractionModeCommand : TimestampedData<InteractionModeCommand>
    {
        public TimestampedInteractionModeCommand(double timestamp, InteractionModeCommand command)
        {
            Timestamp = timestamp;
            Data = command;
        }
    }
}
