/*
 * Carries low-frequency head-rotation samples, either as the raw native struct in
 * LowFreqHeadRotationEventArgs or as a converted LowFreqHeadRotationInfoData in
 * LowFreqHeadRotationDataEventArgs. The factory method turns the microsecond timestamp into
 * milliseconds, the rotation into a Vector3, and validity into a flag. The info object can be
 * flattened into a property bag for consumers.
 */
using System;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking
{
    public class LowFreqHeadRotationEventArgs : EventArgs
    {
        public LowFreqHeadRotationEventArgs(tobii_low_frequency_head_rotation_t lowFreqHeadRotationData)
        {
            LowFreqHeadRotationData = lowFreqHeadRotationData;
        }

        public tobii_low_frequency_head_rotation_t LowFreqHeadRotationData { get; }
    }

    public sealed class LowFreqHeadRotationDataEventArgs : EventArgs
    {
        public LowFreqHeadRotationDataEventArgs(LowFreqHeadRotationInfoData lowFreqHeadRotationInfoData)
        {
            LowFreqHeadRotationData = lowFreqHeadRotationInfoData;
        }

        public LowFreqHeadRotationInfoData LowFreqHeadRotationData { get; }
    }

    public sealed class LowFreqHeadRotationInfoData : IPropertyBagConvertible
    {
        public LowFreqHeadRotationInfoData(double timestamp, Vector3 headRotation, bool hasHeadRotation)
        {
            Timestamp = timestamp;
            HeadRotation = headRotation;
            HasHeadRotation = hasHeadRotation;
        }

        private LowFreqHeadRotationInfoData()
        {
        }

        public double Timestamp { get; }

        public Vector3 HeadRotation { get; }

        public bool HasHeadRotation { get; }

        /// <summary>
        /// Keys come from nameof, so they follow the property names exactly.
        /// </summary>
        public IPropertyBag ConvertToPropertyBag()
        {
            var builder = new PropertyBagBuilder();

            builder.Add(nameof(Timestamp), Timestamp);
            builder.Add(nameof(HasHeadRotation), HasHeadRotation);
            builder.Add(nameof(HeadRotation), HeadRotation);

            return builder.Build();
        }

        /// <summary>
        /// Any validity other than TOBII_VALIDITY_VALID yields HasHeadRotation false, but the
        /// rotation values are still copied through unchanged.
        /// </summary>
        internal static LowFreqHeadRotationInfoData CreateFromStreamEngineLowFreqHeadRotationData(tobii_low_frequency_head_rotation_t data)
        {
            return new LowFreqHeadRotationInfoData(
                data.timestamp_us.MicrosecondsToMilliseconds(),
                data.rotation_xyz.ToVector3(),
                data.validity == tobii_validity_t.TOBII_VALIDITY_VALID);
        }
    }
}
