/*
 * Holds one head pose sample with validity for each component and turns it into a property bag.
 * CreateFromStreamEngineHeadPoseData builds it from a raw Stream Engine head pose.
 * ConvertToPropertyBag exposes the same five values under fixed keys.
 */
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.StreamEngine;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class HeadInfoData : IPropertyBagConvertible
    {
        public HeadInfoData(double timestamp, Vector3 headPosition, Vector3 headRotation,
            bool hasPosition, bool hasRotationX, bool hasRotationY, bool hasRotationZ)
        {
            Timestamp = timestamp;
            HeadPosition = headPosition;
            HeadRotation = headRotation;
            HasHeadPosition = hasPosition;
            HasHeadRotation = new HeadRotationValidity(hasRotationX, hasRotationY, hasRotationZ);
        }

        /// <summary>
        /// Leaves every value at its default. HasHeadRotation has no setter, so it stays the
        /// all-false struct.
        /// </summary>
        private HeadInfoData()
        {
        }

        public double Timestamp { get; private set; }

        public Vector3 HeadPosition { get; private set; }

        public Vector3 HeadRotation { get; private set; }

        public bool HasHeadPosition { get; private set; }

        public HeadRotationValidity HasHeadRotation { get; }

        public IPropertyBag ConvertToPropertyBag()
        {
            var propertyBagBuilder = new PropertyBagBuilder();
            // These key names are what readers of the bag look up, so renaming one changes what
            // they find.
            propertyBagBuilder.Add("Timestamp", Timestamp);
            propertyBagBuilder.Add("HasHeadPosition", HasHeadPosition);
            propertyBagBuilder.Add("HasHeadRotation", HasHeadRotation);
            propertyBagBuilder.Add("HeadPosition", HeadPosition);
            propertyBagBuilder.Add("HeadRotation", HeadRotation);
            return propertyBagBuilder.Build();
        }

        internal static HeadInfoData CreateFromStreamEngineHeadPoseData(tobii_head_pose_t data)
        {
            // timestamp_us goes through MicrosecondsToMilliseconds. Each validity flag is true
            // only for TOBII_VALIDITY_VALID, so any other validity value counts as missing.
            return new HeadInfoData(data.timestamp_us.MicrosecondsToMilliseconds(),
                data.position_xyz.ToVector3(), data.rotation_xyz.ToVector3(),
                (data.position_validity == tobii_validity_t.TOBII_VALIDITY_VALID),
                (data.rotation_x_validity == tobii_validity_t.TOBII_VALIDITY_VALID),
                (data.rotation_y_validity == tobii_validity_t.TOBII_VALIDITY_VALID),
                (data.rotation_z_validity == tobii_validity_t.TOBII_VALIDITY_VALID));
        }
    }
}
