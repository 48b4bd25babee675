using System;
using System.Collections.Generic;
using System.Threading;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Dimmable device.
    /// </summary>
    public interface IDimmableScreen : IDisposable
    {
        /// <summary>
        /// Gets the display device name.
        /// </summary>
        string DeviceName { get; }

        /// <summary>
        /// Gets the display device instance paths.
        /// </summary>
        IEnumerable<string> DeviceInstancePaths { get; }

        /// <summary>
        /// Gets an identifier useful when logging or debugging, for example a VCP handle or a monitor device interface path.
        /// </summary>
        string IdForLogging { get; }

        /// <summary>
        /// Get the current brightness.
        /// </summary>
        /// <returns>Brightness in percentage [0, 100].</returns>
        double GetCurrentBrightness();

        /// <summary>
        /// Set brightness.
        /// </summary>
        /// <param name="brightness">Brightness in percentage to set.</param>
        /// <param name="token">Cancellation token.</param>
        void SetBrightness(double brightness, CancellationToken token);

        /// <summary>
        /// Create a restore point.
        /// </summary>
        void CreateRestorePoint();

        /// <summary>
        /// Restore brightness given a previously created restore point.
        /// </summary>
        void RestoreBrightness();

        /// <summary>
        /// Update the restore point with the screen brightness information in the source.
        /// Convert acquired source dim value to restore dim value based on its current dim state, if it's currently undimmed, use the brightness value directly as restore dim value.
        /// </summary>
        /// <param name="source">Representation to acquire brightness value.</param>
        /// <param name="isDimmed">If the screen brightness specified is in dim state.</param>
        void UpdateRestorePoint(IDimmableScreen source, bool isDimmed);
    }
}
