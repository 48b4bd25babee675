namespace Tobii.EyeX.Common
{
    using System;

    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    ///     Interfaces used to represent eye tracker scrren bounds.
    /// </summary>
    public interface IEyeTrackingScreenBoundsProvider
    {
        /// <summary>
        ///     Gets the screen bounds as registered in the system settings page.
        /// </summary>
        /// <value>The bounds for the eye tracking screen.</value>
        Rectangle ScreenBounds { get; }

        /// <summary>
        ///     Raised when <see cref="IEyeTrackingScreenBoundsProvider" />'s screen becomes different then what
        ///     System.Windows.Systemparameters.PrimaryScreenHeight / Width report when eye
        ///     tracking is enabled. Could potentially be raised once if the screen bounds have changed prior to eye tracking
        ///     being enabled.
        /// </summary>
        event EventHandler<ScreenBoundsChangedEventArgs> TrackedScreenBoundsChanged;
    }

    /// <summary>
    ///     Interface used to represent eye tracker scrren configuration.
    /// </summary>
    public interface IEyeTrackingScreenProvider : IEyeTrackingScreenBoundsProvider, IScreenManager
    {
        /// <summary>
        ///     Gets the currently tracked screen.
        /// </summary>
        /// <value>The calibration screen.</value>
        ScreenInformation TrackedScreen { get; }
    }
}
