using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Actions;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    /// <summary>
    /// A screen whose brightness can be set. Brightness is relative to the restore point (the
    /// screen's own brightness before dimming): 1 restores it, 0 is fully dimmed. Screens are the
    /// same screen when their device name and instance paths (IdForLogging) are.
    /// </summary>
    internal abstract class DimmableScreenBase : IDimmableScreen
    {
        private readonly string[] _deviceInstancePaths;

        protected DimmableScreenBase(string deviceName, string[] deviceInstancePaths)
        {
            DeviceName = deviceName;
            _deviceInstancePaths = deviceInstancePaths;
        }

        public string DeviceName { get; }

        public IEnumerable<string> DeviceInstancePaths => _deviceInstancePaths;

        public string IdForLogging => $@"{DeviceName} ({string.Join(@", ", _deviceInstancePaths)})";

        public virtual bool Active { get; set; } = true;

        public double? RestorePoint { get; set; }

        public abstract double GetCurrentBrightness();

        public abstract Task SetBrightness(double brightness, CancellationToken token);

        public abstract Task AnimateBrightness(IAnimatedBrightness animatedBrightness);

        public abstract void Dispose();

        /// <summary>
        /// Records the brightness at this moment as the one to restore.
        /// </summary>
        public virtual void CreateRestorePoint() => CreateRestorePoint(GetCurrentBrightness());

        protected void CreateRestorePoint(double value)
        {
            RestorePoint = value;
            this.LogDebug($@"Created brightness restore point for {IdForLogging}: {value.ToString(CultureInfo.InvariantCulture)}");
        }

        /// <summary>
        /// Brings the screen back to its restore point; false when none is stored.
        /// </summary>
        public async Task<bool> RestoreBrightness()
        {
            if (!RestorePoint.HasValue)
            {
                return false;
            }

            this.LogDebug($@"Restoring brightness for {IdForLogging} to: {RestorePoint.Value.ToString(CultureInfo.InvariantCulture)}");
            await SetBrightness(1.0, CancellationToken.None);
            return true;
        }

        public void ResetStoredBrightness()
        {
            RestorePoint = null;
        }

        public bool Equals(IDimmableScreen other) => other != null && IdForLogging == other.IdForLogging;

        public override bool Equals(object obj) => Equals(obj as IDimmableScreen);

        public override int GetHashCode() => IdForLogging.GetHashCode();
    }

    /// <summary>
    /// A screen dimmed through its backlight (WMI monitor brightness).
    /// </summary>
    public interface IWmiDimmableScreen : IDimmableScreen
    {
    }
}
