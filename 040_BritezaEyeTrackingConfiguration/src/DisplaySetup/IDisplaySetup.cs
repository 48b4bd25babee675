#region Imports

using System;
using System.Windows;

#endregion

namespace Briteza.EyeTracking.Configuration.DisplaySetup
{
    /// <summary>
    /// Defines a display setup configurator that is used to apply display incoming from the eye tracker.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public interface IDisplaySetup : IDisposable
    {
        #region Events

        /// <summary>
        /// Occurs when the eye tracked display is changed.
        /// </summary>
        event EventHandler<DisplayChangedEventArgs> DisplayChanged;
        #endregion Events

        #region Properties

        /// <summary>
        /// Gets the name of the display where the eye tracker is connected to.
        /// </summary>
        /// <value>
        /// The name of the display.
        /// </value>
        string DeviceName { get; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Applies the specified deviceName.
        /// </summary>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="size">The size.</param>
        /// <param name="eyeTrackerSerialNumber">The eye tracker serial number.</param>
        /// <param name="eyeTrackerOffset">The offset the eye tracker is positioned in the display coordinate system</param>
        void Apply(
            string deviceName,
            Size size,
            string eyeTrackerSerialNumber = null,
            Offset eyeTrackerOffset = new Offset());
        #endregion Methods
    }
}
