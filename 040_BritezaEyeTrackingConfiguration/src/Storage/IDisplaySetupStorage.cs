#region Imports

using System;
using Briteza.EyeTracking.Configuration.DisplaySetup;

#endregion

namespace Briteza.EyeTracking.Configuration.Storage
{
    /// <summary>
    /// Defines the functionality of a display setup storage.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public interface IDisplaySetupStorage : IDisposable
    {
        #region Methods

        /// <summary>
        /// Loads the display configuration for a display up that has a certain eye tracker connected to it.
        /// </summary>
        /// <param name="deviceName">The GDI device name of the monitor where the eye tracker is connected to.</param>
        /// <param name="eyeTrackerSerialNumber">The eye tracker serial number.</param>
        /// <returns>The <see cref="DisplaySetupData"/> loaded from persistence, or null if it doesn't exists.</returns>
        DisplaySetupData Load(
            string deviceName,
            string eyeTrackerSerialNumber);

        /// <summary>
        /// Saves the specified display configuration data.
        /// </summary>
        /// <param name="data">The display configuration to store in persistence.</param>
        void Save(DisplaySetupData data);
        #endregion Methods
    }
}
