#region Imports

using System;
using Briteza.EyeTracking.Configuration.Calibration;
using Briteza.EyeTracking.Configuration.DisplaySetup;

#endregion

namespace Briteza.EyeTracking.Configuration
{
    /// <summary>
    /// Defines a configurator that contains all different configurations options.
    /// </summary>
    /// <seealso cref="IDisposable"/>
    public interface IConfigurator : IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets the calibration configurator.
        /// </summary>
        /// <value>
        /// The calibration.
        /// </value>
        ICalibration Calibration { get; }

        /// <summary>
        /// Gets the display setup configurator.
        /// </summary>
        /// <value>
        /// The display setup.
        /// </value>
        IDisplaySetup DisplaySetup { get; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Enables all configurators.
        /// </summary>
        void Enable();

        /// <summary>
        /// Disables all configurators.
        /// </summary>
        void Disable();
        #endregion Methods
    }
}
