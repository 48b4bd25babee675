using Tobii.Tech.NETCommon.Timing;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Framework
{
    
    /// <summary>
    /// TimestampedGazeTracking indicates whether or not eye(s) are being tracked.
    /// </summary>
    public class TimestampedGazeTrackingData : TimestampedData<GazeTracking>
    {
        /// <summary>
        /// Timestamped wrapper for GazeTracking, with no members of its own.
        /// </summary>
        public TimestampedGazeTrackingData()
            : base()
        {

        }
    }
}
