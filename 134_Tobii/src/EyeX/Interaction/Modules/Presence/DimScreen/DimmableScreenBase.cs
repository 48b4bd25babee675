/*
 * Holds the shared state of a dimmable display: its device name, its device instance paths for log
 * labels, and one stored brightness kept as a restore point. Subclasses supply reading, setting
 * and disposing. The base reads the current level when asked for a restore point and calls
 * SetBrightness when restoring.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Base class for implementing a dimmable screen.
    /// </summary>
    public abstract class DimmableScreenBase : IDimmableScreen, IDisposable
    {
        private readonly string[] _deviceInstancePaths;
        /// <summary>
        /// Last restore-point value, written by CreateRestorePoint or by subclasses through
        /// StoredBrightness, and printed in the restore log line.
        /// </summary>
        private double _storedBrightness;

        /// <summary>
        /// Dispose the implementation.
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Gets the current brightness.
        /// </summary>
        /// <returns>Current brightness in percentages (0.0 - 1.0)</returns>
        public abstract double GetCurrentBrightness();

        public abstract void SetBrightness(double brightness, CancellationToken token);

        protected DimmableScreenBase(string deviceName, string[] deviceInstancePaths)
        {
            DeviceName = deviceName;
            _deviceInstancePaths = deviceInstancePaths;
        }

        public string DeviceName { get; }
        public string IdForLogging => DeviceName + " (" + DeviceInstancePathsString() + ")";
        /// <summary>
        /// Virtual so a subclass can choose another value; the default captures whatever
        /// GetCurrentBrightness reports at the moment of the call.
        /// </summary>
        public virtual void CreateRestorePoint()
        {
            CreateRestorePoint(GetCurrentBrightness());
        }

        protected void CreateRestorePoint(double value)
        {
            _storedBrightness = value;

            // Invariant culture keeps the logged decimal separator a dot whatever the system
            // locale.
            this.LogDebug($"Created brightness restore point for {IdForLogging}: " + _storedBrightness.ToString(CultureInfo.InvariantCulture));
        }

        public void RestoreBrightness()
        {
            this.LogDebug($"Restoring brightness for {IdForLogging} to: " + _storedBrightness.ToString(CultureInfo.InvariantCulture));
            SetBrightness(1.0, CancellationToken.None);
        }

        protected double StoredBrightness
        {
            get { return _storedBrightness; }
            set { _storedBrightness = value; }
        }

        public IEnumerable<string> DeviceInstancePaths => _deviceInstancePaths;

        /// <summary>
        /// Joins the paths with a comma and a space, so paths A and B give A, B; an empty array
        /// gives an empty string.
        /// </summary>
        private string DeviceInstancePathsString()
        {
            var builder = new StringBuilder();
            foreach(var path in _deviceInstancePaths)
            {
                if (builder.Length > 0) builder.Append(", ");
                builder.Append(path);
            }

            return builder.ToString();
        }
    }
}
