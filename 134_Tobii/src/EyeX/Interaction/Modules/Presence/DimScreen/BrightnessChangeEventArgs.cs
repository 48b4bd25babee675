namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    using System;

    /// <summary>
    /// The brightness change event args.
    /// </summary>
    public sealed class BrightnessChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BrightnessChangeEventArgs"/> class.
        /// </summary>
        /// <param name="cancelled">
        /// The brightness change is cancelled if true.
        /// </param>
        /// <param name="normalizedTargetBrightness">
        /// Target brightness as normalized value in 0-1 range.
        /// </param>
        /// <param name="screenCount">
        /// The screen counts.
        /// </param>
        /// <param name="displayDeviceCount">
        /// The display device count.
        /// </param>
        public BrightnessChangeEventArgs(bool cancelled, double normalizedTargetBrightness, int screenCount, int displayDeviceCount)
        {
            // Values are stored as given, with no range check. A target outside 0-1 or a negative
            // count passes through unchanged.
            this.Cancelled = cancelled;
            this.ScreenCount = screenCount;
            this.DisplayDeviceCount = displayDeviceCount;
            // DimScreenFeature counts a target below 1 as a finished dim and a target of 1 or more
            // as a finished undim.
            this.NormalizedTargetBrightness = normalizedTargetBrightness;
        }

        /// <summary>
        /// Gets a value indicating whether the brightness change is cancelled.
        /// </summary>
        public bool Cancelled { get; }

        /// <summary>
        /// Gets the normalized target brightness.
        /// </summary>
        public double NormalizedTargetBrightness { get; }

        /// <summary>
        /// Gets the screen count.
        /// </summary>
        public int ScreenCount { get; }

        /// <summary>
        /// Gets the display device count.
        /// </summary>
        public int DisplayDeviceCount { get; }
    }
}
