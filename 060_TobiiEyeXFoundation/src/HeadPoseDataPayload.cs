/*
 * Holds one head pose sample as HeadInfoData plus a separate timestamp, and exposes it as a
 * property bag. The constructor copies the timestamp out of the head data, and after that the two
 * are independent; only the Timestamp bag entry can change the field. EnsureTypeProperties
 * presents position, rotation and their availability flags as read-only bag entries computed from
 * HeadInfoData on each read. CreateDeepCopy rebuilds HeadInfoData so that the copy carries this
 * payload's timestamp.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework;
using System.Diagnostics.CodeAnalysis;


namespace Tobii.EyeX.Foundation
{
    public class HeadPoseDataPayload : InteractionObjectBase, ICopyable<HeadPoseDataPayload>
    {
        /// <summary>
        /// Starts as headInfoData.Timestamp and can later differ from it through the bag entry.
        /// </summary>
        private double _timestamp;
        private HeadInfoData _headInfoData;

        public HeadInfoData HeadInfoData
        {
            get { return _headInfoData; }
            // Replacing HeadInfoData does not update _timestamp.
            set { _headInfoData = value; }
        }
        
        public HeadPoseDataPayload(HeadInfoData headInfoData)
        {
            _headInfoData = headInfoData;
            _timestamp = headInfoData.Timestamp;
        }

        public double Timestamp
        {
            get { return _timestamp; }
            private set { _timestamp = value; }
        }

        public HeadPoseDataPayload CreateDeepCopy()
        {
            // The head data is rebuilt field by field using this payload's Timestamp rather than
            // HeadInfoData.Timestamp, so a timestamp changed through the bag carries into the
            // copy. The rotation flags are unpacked into their X, Y and Z parts.
            var tmpHeadInfoData = new HeadInfoData(Timestamp, HeadInfoData.HeadPosition, HeadInfoData.HeadRotation, HeadInfoData.HasHeadPosition,
                HeadInfoData.HasHeadRotation.HasHeadRotationX, HeadInfoData.HasHeadRotation.HasHeadRotationY, HeadInfoData.HasHeadRotation.HasHeadRotationZ);
            // The rebuilt value goes only to the copy; this object's _headInfoData is left
            // as it is.
            var result = new HeadPoseDataPayload(tmpHeadInfoData);

            if (ExtraProperties != null)
            {
                // The implicit upcast to the base type lets the copy be passed by ref to
                // CopyExtraProperties.
                InteractionObjectBase tmpResult = result;
                CopyExtraProperties(ref tmpResult);
            }

            return result;
        }

        public object CreateDeepObjectCopy()
        {
            return CreateDeepCopy();
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Is private and init is generated.")]
        protected override Dictionary<string, IProperty> EnsureTypeProperties()
        {
            return EnsureFuncProperties().Properties;
        }

        private PropertyCollection<HeadPoseDataPayload> EnsureFuncProperties()
        {
            var pc = new PropertyCollection<HeadPoseDataPayload>
            {
                InteractionObject = this
            };

            // Only Timestamp has a working setter. The other four entries read from HeadInfoData,
            // converting position, rotation and the rotation flags to property bags on every read,
            // and discard any written value.
            pc.Properties = new Dictionary<string, IProperty>
            {
                {
                    "Timestamp",
                    new FuncProperty<HeadPoseDataPayload, double>(
                        "Timestamp",
                        payload => payload._timestamp,
                        (payload, value) => { payload._timestamp = value; }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "HasHeadPosition",
                    new FuncProperty<HeadPoseDataPayload, bool>(
                        "HasHeadPosition",
                        payload => payload.HeadInfoData.HasHeadPosition,
                        (payload, value) => { }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "HasHeadRotation",
                    new FuncProperty<HeadPoseDataPayload, IPropertyBag>(
                        "HasHeadRotation",
                        payload => payload.HeadInfoData.HasHeadRotation.ConvertToPropertyBag(),
                        (payload, value) => { }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "HeadPosition",
                    new FuncProperty<HeadPoseDataPayload, IPropertyBag>(
                        "HeadPosition",
                        payload => payload.HeadInfoData.HeadPosition.ConvertToPropertyBag(),
                        (payload, value) => { }
                    )
                    { PropertyCollection = pc }
                },
                {
                    "HeadRotation",
                    new FuncProperty<HeadPoseDataPayload, IPropertyBag>(
                        "HeadRotation",
                        payload => payload.HeadInfoData.HeadRotation.ConvertToPropertyBag(),
                        (payload, value) => { }
                    )
                    { PropertyCollection = pc }
                },
            };
            return pc;
        }
    }
}
