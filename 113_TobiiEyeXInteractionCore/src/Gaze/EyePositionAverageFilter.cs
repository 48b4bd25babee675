/*
 * Smooths eye positions with a moving average over the most recent samples from one eye. Each
 * NewEyePosition event contributes the left eye's position when the manager reports that the left
 * eye has more history, and the right eye's otherwise; the sample is dropped if that eye's
 * position is absent. After every enqueue the average is recomputed over the whole queue and
 * stamped with the newest sample's time.
 */
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Interaction.Core.Extensions;

namespace Tobii.EyeX.Interaction.Core.Gaze
{
    /// <summary>
    /// This filter takes the latest X eyepositions and takes the average position of these.
    /// </summary>
    public class EyePositionAverageFilter : IEyePositionFilter
    {
        /// <summary>
        /// Capacity passed to the circular queue, which sets how many recent samples the average
        /// can span.
        /// </summary>
        private const int QueSize = 20;

        private readonly IEyePositionManager _eyePositionManager;
        private readonly CircularQueue<TimestampedVector3> _previousData;

        private TimestampedVector3 _average;

        public EyePositionAverageFilter(IEyePositionManager eyePositionManager)
        {
            _eyePositionManager = eyePositionManager;
            _eyePositionManager.NewEyePosition += OnNewData;
            _previousData = new CircularQueue<TimestampedVector3>(QueSize);
            // Until the first sample arrives, readers get a default-constructed value.
            _average = new TimestampedVector3();
        }

        private void OnNewData(object sender, TimestampedEyePosition e)
        {
            if (_eyePositionManager.HasTheLeftEyeMoreHistoricalData())
            {
                if (e.Data.HasLeftEyePosition)
                {
                    EnqueNewValue(new TimestampedVector3(e.Data.LeftEyePosition, e.Timestamp));
                }
            }
            else
            {
                if (e.Data.HasRightEyePosition)
                {
                    EnqueNewValue(new TimestampedVector3(e.Data.RightEyePosition, e.Timestamp));
                }
            }
        }

        private void EnqueNewValue(TimestampedVector3 newData)
        {
            _previousData.Enqueue(newData);
            var newVectorCumulated = _previousData.Aggregate(Vector3.Zero, (current, timestampedVector3) => current + timestampedVector3.Vector3.ToNewVector3());
            // Dividing by Count rather than QueSize keeps the average right while the queue is
            // still filling: after 3 samples the sum is divided by 3.
            _average = new TimestampedVector3((newVectorCumulated.ToOldVector3()) / _previousData.Count, newData.Timestamp);
        }

        public Vector3 LatestFiltered()
        {
            return _average.Data.ToNewVector3();
        }

        public TimestampedVector3 LatestFilteredTimestamped()
        {
            return _average;
        }

        public void SetAlternationOfEye(bool allowAlternatingEye)
        {
            _eyePositionManager.AllowAlternatingEye(allowAlternatingEye);
        }

    }
}
