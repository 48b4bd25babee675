/*
 * Smooths eye positions with an exponential moving average. For each sample it takes the eye that
 * the manager reports as having more history and skips the sample when that eye's position is
 * missing. The single filtered value is updated in place, so the instance returned by
 * LatestFilteredTimestamped reflects later updates.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.Extensions;

namespace Tobii.EyeX.Interaction.Core.Gaze
{
    public class EyePositionExponentialFilter : IEyePositionFilter
    {
        /// <summary>
        /// Weight given to the newest sample: filtered = 0.1 * raw + 0.9 * previous, so a step from
        /// 0 to 10 reads 1.0, then 1.9, then 2.71.
        /// </summary>
        private const double Alpha = 0.10;

        private readonly TimestampedVector3 _latestFiltered;
        private readonly IEyePositionManager _eyePositionManager;

        public EyePositionExponentialFilter(IEyePositionManager eyePositionManager)
        {
            _eyePositionManager = eyePositionManager;
            _eyePositionManager.NewEyePosition += OnNewEyePosition;
            // Starts from a default-constructed value, which the first samples are blended with
            // until it has been outweighed.
            _latestFiltered = new TimestampedVector3();
        }

        private void OnNewEyePosition(object sender, TimestampedEyePosition timestampedEyePosition)
        {
            if (_eyePositionManager.HasTheLeftEyeMoreHistoricalData())
            {
                if (timestampedEyePosition.Data.HasLeftEyePosition)
                    CalculateNewFilteredPos(timestampedEyePosition.Data.LeftEyePosition.ToNewVector3(), timestampedEyePosition.Timestamp);
            }
            else
            {
                if (timestampedEyePosition.Data.HasRightEyePosition)
                    CalculateNewFilteredPos(timestampedEyePosition.Data.RightEyePosition.ToNewVector3(), timestampedEyePosition.Timestamp);
            }
        }

        private void CalculateNewFilteredPos(Vector3 rawPosition, double timestamp)
        {
            // The vector and the timestamp are written in two separate steps on the shared
            // instance that callers may hold.
            _latestFiltered.Vector3 = FilterEyePosition(rawPosition).ToOldVector3();
            _latestFiltered.Timestamp = timestamp;
        }

        private Vector3 FilterEyePosition(Vector3 currentRaw)
        {
            return Alpha * currentRaw + (1 - Alpha) * _latestFiltered.Data.ToNewVector3();
        }

        public Vector3 LatestFiltered()
        {
            return _latestFiltered.Vector3.ToNewVector3();
        }

        public TimestampedVector3 LatestFilteredTimestamped()
        {
            return _latestFiltered;
        }

        public void SetAlternationOfEye(bool allowAlternatingEye)
        {
            _eyePositionManager.AllowAlternatingEye(allowAlternatingEye);
        }
    }
}
