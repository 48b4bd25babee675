using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;

namespace Tobii.Configuration.Common.EyePositioning
{
    /// <summary>
    /// Turns user position data into on-screen eye markers and a status.
    /// </summary>
    public interface IEyesPositioningParametersCalculator
    {
        EyesPositionStatus Status { get; }

        int EyeSize { get; }

        /// <summary>
        /// Null when that eye is not available.
        /// </summary>
        Point? LeftEyePosition { get; }

        Point? RightEyePosition { get; }

        /// <summary>
        /// Initialize all constants that will not change during this instance life time
        /// </summary>
        void Init();

        void ReceiveUserPositionData(IUserPositionGuideData userPositionGuide);
    }
}
