/*
 * Carries low-frequency head-position samples in two forms. LowFreqHeadPositionEventArgs wraps the
 * raw native struct, and LowFreqHeadPositionDataEventArgs wraps a converted
 * LowFreqHeadPositionInfoData. The static factory converts the raw sample: the timestamp goes
 * through MicrosecondsToMilliseconds, the position becomes a Vector3, and validity becomes a flag.
 * That converted data can then be flattened into a property bag.
 */
using System;
using Tobii.StreamEngine;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking
{
    public class LowFreqHeadPositionEventArgs : EventArgs
    {
        public LowFreqHeadPositionEventArgs(tobii_low_frequency_head_position_t lowFreqHeadPositionData)
        {
            this.LowFreqHeadPositionData = lowFreqHeadPositionData;
        }

        public tobii_low_frequency_head_position_t LowFreqHeadPositionData { get; }
    }
    
    public sealed class LowFreqHeadPositionDataEventArgs : EventArgs
    {
        public LowFreqHeadPositionDataEventArgs(LowFreqHeadPositionInfoData lowFreqHeadPositionInfoData)
        {
            LowFreqHeadPositionData = lowFreqHeadPositionInfoData;
        }

        public LowFreqHeadPositionInfoData LowFreqHeadPositionData { get; }
    }

    public sealed class LowFreqHeadPositionInfoData : IPropertyBagConvertible
    {
        public LowFreqHeadPositionInfoData(double timestamp, Vector3 headPosition, bool hasHeadPosition)
        {
            this.Timestamp = timestamp;
            this.HeadPosition = headPosition;
            this.HasHeadPosition = hasHeadPosition;
        }

        private LowFreqHeadPositionInfoData()
        {
        }

        public double Timestamp { get; }

        public Vector3 HeadPosition { get; }

        public bool HasHeadPosition { get; }

        /// <summary>
        /// Bag keys are the property names, so renaming a property changes the keys that consumers
        /// see.
        /// </summary>
        public IPropertyBag ConvertToPropertyBag()
        {
            var builder = new PropertyBagBuilder();

            builder.Add(nameof(Timestamp), Timestamp);
            builder.Add(nameof(HasHeadPosition), HasHeadPosition);
            builder.Add(nameof(HeadPosition), HeadPosition);

            return builder.Build();
        }

        /// <summary>
        /// The position is copied even when the sample is invalid, so readers must check
        /// HasHeadPosition. The flag is true only for TOBII_VALIDITY_VALID.
        /// </summary>
        internal static LowFreqHeadPositionInfoData CreateFromStreamEngineLowFreqHeadPositionData(tobii_low_frequency_head_position_t data)
        {
            return new LowFreqHeadPositionInfoData(
                data.timestamp_us.MicrosecondsToMilliseconds(),
                data.position_xyz.ToVector3(),
                data.validity == tobii_validity_t.TOBII_VALIDITY_VALID);
        }
    }
}
