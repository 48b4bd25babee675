namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// One gaze sample of both eyes: which eyes give gaze after the tracked-eye setting
    /// (ConfiguredEyesWithGaze), which have a valid position (TrackedEyes), which have a valid
    /// gaze point (DetectedEyes); the timestamp is in milliseconds.
    /// </summary>
    public sealed class EyeInfoData
    {
        public EyeInfoData(EyeInfo left, EyeInfo right, EyeConfiguration configuredEyesWithGaze,
            EyeConfiguration trackedEyes, EyeConfiguration detectedEyes, double timestamp)
        {
            Left = left;
            Right = right;
            ConfiguredEyesWithGaze = configuredEyesWithGaze;
            TrackedEyes = trackedEyes;
            DetectedEyes = detectedEyes;
            Timestamp = timestamp;
        }

        public EyeInfo Left { get; }

        public EyeInfo Right { get; }

        public EyeConfiguration ConfiguredEyesWithGaze { get; }

        public EyeConfiguration TrackedEyes { get; }

        public EyeConfiguration DetectedEyes { get; }

        public double Timestamp { get; }

        /// <summary>
        /// True when at least one configured eye gives gaze.
        /// </summary>
        public bool IsValid()
        {
            return ConfiguredEyesWithGaze != EyeConfiguration.None;
        }
    }
}
