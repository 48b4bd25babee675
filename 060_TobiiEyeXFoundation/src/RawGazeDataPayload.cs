/*
 * Adapts one EyeInfoData sample into a property-bag object. Eye configuration enums become fixed
 * strings, each eye's data becomes a nested bag, and the timestamp is kept in its own field. The
 * strings and bags are produced on first read and cached. The property collection reads them
 * through the public properties, so its entries for them ignore writes. The static
 * ToEyeConfiguration methods map the strings back to enum values.
 */
using System.Collections.Generic;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Foundation
{
    public class RawGazeDataPayload : InteractionObjectBase, ICopyable<RawGazeDataPayload>, ICopyableObject
    {
        private string _trackedEyes;
        private string _detectedEyes;
        private EyeInfoData _rawData;
        private IPropertyBag _leftBag;
        private IPropertyBag _rightBag;
        /// <summary>
        /// The constructor seeds this from the eye data. After that it changes only through
        /// Timestamp or its bag entry, independently of RawData.
        /// </summary>
        private double _timestamp;

        public EyeInfoData RawData
        {
            get => _rawData;
            // Replacing the eye data resets neither the cached strings and bags nor the timestamp,
            // so values already read stay as they were.
            set => _rawData = value;
        }

        public RawGazeDataPayload(EyeInfoData rawData)
        {
            _rawData = rawData;
            _timestamp = rawData.Timestamp;
        }

        /// <summary>
        /// Derived from ConfiguredEyesWithGaze, not from the eye data's TrackedEyes value, and
        /// computed on the first read only.
        /// </summary>
        public string TrackedEyes => _trackedEyes ?? (_trackedEyes = GetTrackedEyesString(_rawData.ConfiguredEyesWithGaze));

        public string DetectedEyes => _detectedEyes ?? (_detectedEyes = GetDetectedEyesString(_rawData.DetectedEyes));

        public double Timestamp { get => _timestamp; set => _timestamp = value; }

        /// <summary>
        /// The converted bag is created once, and the same instance is returned on later reads.
        /// </summary>
        public IPropertyBag Left => _leftBag ?? (_leftBag = _rawData.Left.ConvertToPropertyBag());

        public IPropertyBag Right => _rightBag ?? (_rightBag = _rawData.Right.ConvertToPropertyBag());

        /// <summary>
        /// Builds new EyeInfo and EyeInfoData objects from the current values. The constructor then
        /// takes the timestamp from RawData, and the cached strings and bags start empty and are
        /// rebuilt on first read.
        /// </summary>
        public RawGazeDataPayload CreateDeepCopy() => new RawGazeDataPayload(
            new EyeInfoData(
                new EyeInfo(
                    RawData.Left.GazePointOnDisplayNormalized,
                    RawData.Left.GazePointFromScreenCenterMM,
                    RawData.Left.EyePositionInTrackBoxNormalized,
                    RawData.Left.EyePositionFromScreenCenterMM),
                new EyeInfo(
                    RawData.Right.GazePointOnDisplayNormalized,
                    RawData.Right.GazePointFromScreenCenterMM,
                    RawData.Right.EyePositionInTrackBoxNormalized,
                    RawData.Right.EyePositionFromScreenCenterMM),
                RawData.ConfiguredEyesWithGaze,
                RawData.TrackedEyes,
                RawData.DetectedEyes,
                RawData.Timestamp));

        public object CreateDeepObjectCopy() => CreateDeepCopy();

        protected override Dictionary<string, IProperty> EnsureTypeProperties() => EnsureFuncProperties().Properties;

        private PropertyCollection<RawGazeDataPayload> EnsureFuncProperties()
        {
            var collection = new PropertyCollection<RawGazeDataPayload> { InteractionObject = this };
            // ConfiguredEyesWithGaze, DetectedEyes, Left and Right are read-only views over the
            // cached values; only Timestamp can be written.
            collection.Properties = new Dictionary<string, IProperty>
            {
                {
                    "ConfiguredEyesWithGaze",
                    new FuncProperty<RawGazeDataPayload, string>("ConfiguredEyesWithGaze",
                        payload => payload.TrackedEyes,
                        (payload, value) => { }) {PropertyCollection = collection}
                },
                {
                    "DetectedEyes",
                    new FuncProperty<RawGazeDataPayload, string>("DetectedEyes",
                        payload => payload.DetectedEyes,
                        (payload, value) => { }) {PropertyCollection = collection}
                },
                {
                    "Timestamp",
                    new FuncProperty<RawGazeDataPayload, double>("Timestamp",
                        payload => payload._timestamp,
                        (payload, value) => payload._timestamp = value
                    ) {PropertyCollection = collection}
                },
                {
                    "Left",
                    new FuncProperty<RawGazeDataPayload, IPropertyBag>("Left",
                        payload => payload.Left,
                        (payload, value) => { }) {PropertyCollection = collection}
                },
                {
                    "Right",
                    new FuncProperty<RawGazeDataPayload, IPropertyBag>("Right",
                        payload => payload.Right,
                        (payload, value) => { }) {PropertyCollection = collection}
                }
            };
            return collection;
        }

        /// <summary>
        /// Any value other than Both, Left or Right, such as NotSet, maps to the None string.
        /// </summary>
        private static string GetTrackedEyesString(EyeConfiguration configuredEyesWithGazeConfig)
        {
            switch (configuredEyesWithGazeConfig)
            {
                case EyeConfiguration.Both:
                    return "ConfiguredEyesWithGazeBoth";
                case EyeConfiguration.Left:
                    return "ConfiguredEyesWithGazeLeft";
                case EyeConfiguration.Right:
                    return "ConfiguredEyesWithGazeRight";
                default:
                    return "ConfiguredEyesWithGazeNone";
            }
        }

        /// <summary>
        /// Uses the same mapping as GetTrackedEyesString with the DetectedEyes prefix, and unlisted
        /// values give DetectedEyesNone.
        /// </summary>
        private static string GetDetectedEyesString(EyeConfiguration detectedEyesConfig)
        {
            switch (detectedEyesConfig)
            {
                case EyeConfiguration.Both:
                    return "DetectedEyesBoth";
                case EyeConfiguration.Left:
                    return "DetectedEyesLeft";
                case EyeConfiguration.Right:
                    return "DetectedEyesRight";
                default:
                    return "DetectedEyesNone";
            }
        }

        /// <summary>
        /// Inverse of GetTrackedEyesString for Both, Left and Right. The None string, any unknown
        /// string and null all fall to NotSet, so the None string comes back as NotSet rather than
        /// a None value.
        /// </summary>
        public static EyeConfiguration TrackedEyesToEyeConfiguration(string trackedEyes)
        {
            switch (trackedEyes)
            {
                case "ConfiguredEyesWithGazeBoth":
                    return EyeConfiguration.Both;
                case "ConfiguredEyesWithGazeLeft":
                    return EyeConfiguration.Left;
                case "ConfiguredEyesWithGazeRight":
                    return EyeConfiguration.Right;
                default:
                    return EyeConfiguration.NotSet;
            }
        }

        /// <summary>
        /// Mirrors TrackedEyesToEyeConfiguration for the detected strings: DetectedEyesLeft gives
        /// Left, while DetectedEyesNone gives NotSet.
        /// </summary>
        public static EyeConfiguration DetectedEyesToEyeConfiguration(string detectedEyes)
        {
            switch (detectedEyes)
            {
                case "DetectedEyesBoth":
                    return EyeConfiguration.Both;
                case "DetectedEyesLeft":
                    return EyeConfiguration.Left;
                case "DetectedEyesRight":
                    return EyeConfiguration.Right;
                default:
                    return EyeConfiguration.NotSet;
            }
        }
    }
}
