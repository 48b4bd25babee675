/*
 * Pairs a multiple-faces data value with a double timestamp, so it can be passed wherever
 * ITimestampedData of that type is expected. Both properties are set only in the constructor and
 * cannot be reassigned.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;


namespace Tobii.EyeX.Core.Nodes {
    internal class TimestampedMultipleFacesInfoData : ITimestampedData<MultipleFacesInfoData> {
        #region Ctor

        public TimestampedMultipleFacesInfoData(double timestamp, MultipleFacesInfoData data) {
            Timestamp = timestamp;
            Data = data;
        }

        #endregion

        #region ITimestampedData implementation

        public double Timestamp { get; }

        public MultipleFacesInfoData Data { get; }

        #endregion
    }
}
