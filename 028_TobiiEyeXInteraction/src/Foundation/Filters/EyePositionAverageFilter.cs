/*
 * Smooths eye position samples of a single eye into an average over a circular queue created for
 * 20 entries. The first sample fixes the eye: left if it reports a left position, otherwise right,
 * and samples for the other eye are ignored from then on. Invalid positions are skipped, and the
 * average stays zero until a valid one arrives.
 */
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Foundation.Filters
{
    public class EyePositionAverageFilter : IEyePositionFilter
    {
        private const int QueSize = 20;
        private readonly CircularQueue<Vector3> _previousData;
        private Vector3 _average;
        private bool? _useLeftEye;

        public EyePositionAverageFilter()
        {
            _previousData = new CircularQueue<Vector3>(QueSize);
            _average = Vector3.Zero;
        }

        public void AddEyePosition(EyePositionData eyePosition)
        {
            if (_useLeftEye == null)
            {
                _useLeftEye = eyePosition.HasLeftEyePosition > 0 ? true : false;
            }

            if (_useLeftEye.Value)
            {
                if (eyePosition.HasLeftEyePosition > 0)
                {
                    EnqueNewValue(eyePosition.LeftEye);
                }
            }
            else
            {
                if (eyePosition.HasRightEyePosition > 0)
                {
                    EnqueNewValue(eyePosition.RightEye);
                }
            }
        }

        private void EnqueNewValue(EyePosition newData)
        {
            if (newData.IsValid)
            {
                _previousData.Enqueue(new Vector3(newData.X, newData.Y, newData.Z));

                // Each stored vector is divided by the current count before summing, so the result
                // is the mean; for example, two samples with X 10 and 20 give 5 + 10 = 15.
                _average = _previousData.Aggregate(Vector3.Zero,
                    (current, eyePosition) => current + (eyePosition/_previousData.Count));
            }
        }

        public Vector3 LatestFiltered()
        {
            return _average;
        }
    }
}
