namespace Tobii.EyeTracking.Integration.Framework.IntegrationId
{
    /// <summary>
    /// The edi state.
    /// </summary>
    public static class EdiState
    {
        /// <summary>
        /// The unknown state.
        /// </summary>
        public static readonly string Unknown = "Unknown";

        /// <summary>
        /// The no gaze state.
        /// </summary>
        public static readonly string NoGaze = "NoGaze";

        /// <summary>
        /// The right eye state.
        /// </summary>
        public static readonly string RightEye = "RightEye";

        /// <summary>
        /// The left eye state.
        /// </summary>
        public static readonly string LeftEye = "LeftEye";

        /// <summary>
        /// The both eyes state.
        /// </summary>
        public static readonly string BothEyes = "BothEyes";

        /// <summary>
        /// The attentive state.
        /// </summary>
        public static readonly string Attentive = "Attentive";

        /// <summary>
        /// The loading state.
        /// </summary>
        public static readonly string Loading = "Loading";

        /// <summary>
        /// The vendor app state.
        /// </summary>
        public static readonly string TobiiApp = "TobiiApp";

        /// <summary>
        /// The greeting state.
        /// </summary>
        public static readonly string Greeting = "Greeting";
    }
}
