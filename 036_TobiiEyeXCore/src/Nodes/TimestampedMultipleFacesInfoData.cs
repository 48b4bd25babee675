/*
 * Immutable pair of a millisecond timestamp and a multiple-faces sample, created by the raw data
 * node and read by the director.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    internal class TimestampedMultipleFacesInfoData : ITimestampedData<MultipleFacesInfoData>
    {
        public TimestampedMultipleFacesInfoData(double timestamp, MultipleFacesInfoData data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public double Timestamp { get; }
        public MultipleFacesInfoData Data { get; }
    }
}
