/*
 * Holds a screen's identity and a brightness restore point, and leaves reading and setting the
 * real brightness to subclasses. The restore point starts at 1.0. It is either captured from
 * GetCurrentBrightness or copied from another screen's stored value, which lets it carry over when
 * the display setup changes and screens are rebuilt through UpdateRestorePoint.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    /// <summary>
    /// Screen that can have its brightness set.
    /// </summary>
    public abstract class DimmableScreenBase : IDimmableScreen
    {
        private readonly string[] _deviceInstancePaths;

        public string DeviceName { get; }

        /// <summary>
        /// Joins the name with all instance paths, e.g. name "D" with paths "p1" and "p2" gives "D
        /// (p1, p2)"; ScreenDimmer also compares screens by this string.
        /// </summary>
        public string IdForLogging => $@"{DeviceName} ({string.Join(@", ", _deviceInstancePaths)})";

        public IEnumerable<string> DeviceInstancePaths => _deviceInstancePaths;

        /// <summary>
        /// Starts at 1.0 and becomes null only if a subclass assigns null through StoredBrightness,
        /// in which case other screens won't copy it.
        /// </summary>
        private double? _storedBrightness;

        protected DimmableScreenBase(string deviceName, string[] deviceInstancePaths)
        {
            DeviceName = deviceName;
            _deviceInstancePaths = deviceInstancePaths;
            _storedBrightness = 1.0;
        }

        public abstract void Dispose();

        /// <summary>
        /// Captures whatever GetCurrentBrightness reports now, so it has to run while the screen is
        /// undimmed, or the dimmed level becomes the restore point.
        /// </summary>
        public virtual void CreateRestorePoint() => CreateRestorePoint(GetCurrentBrightness());

        protected void CreateRestorePoint(double value)
        {
            _storedBrightness = value;
            this.LogDebug($@"Created brightness restore point for {IdForLogging}: {StoredBrightnessString}");
        }

        public void RestoreBrightness()
        {
            this.LogDebug($@"Restoring brightness for {IdForLogging} to: {StoredBrightnessString}");
            // Sets full brightness 1.0 with CancellationToken.None, so a cancellation meant for
            // the animation can't stop the restore.
            SetBrightness(1.0, CancellationToken.None);
        }

        protected double? StoredBrightness
        {
            get => _storedBrightness;
            set => _storedBrightness = value;
        }

        /// <summary>
        /// Invariant culture keeps log output locale independent, e.g. 0.5 prints as "0.5" rather
        /// than "0,5".
        /// </summary>
        protected string StoredBrightnessString =>
            _storedBrightness == null
                ? @"<null>"
                : _storedBrightness.Value.ToString(CultureInfo.InvariantCulture);

        public abstract double GetCurrentBrightness();

        public abstract void SetBrightness(double brightness, CancellationToken token);

        public virtual void UpdateRestorePoint(IDimmableScreen source)
        {
            this.LogDebug($@"update restore point for {IdForLogging} based on {source.IdForLogging}");
            // Only a DimmableScreenBase exposes a stored value; a null stored value leaves this
            // screen's restore point unchanged.
            if (source is DimmableScreenBase sourceBase)
            {
                this.LogDebug(
                    $@"{IdForLogging} source is DSB with point value = {sourceBase.StoredBrightnessString}");
                if (sourceBase.StoredBrightness != null)
                {
                    CreateRestorePoint(sourceBase.StoredBrightness.Value);
                    this.LogDebug($@"{IdForLogging} a new restore point = {StoredBrightnessString}");
                }
            }
            else
            {
                // Any other IDimmableScreen type falls back to capturing this screen's own current
                // brightness.
                this.LogDebug(
                    $@"{IdForLogging} surprisingly, the source is NOT DSB, but {source.GetType().Name}. Creating a default restore point.");
                CreateRestorePoint();
            }
        }

        /// <summary>
        /// This overload ignores source: when not dimmed it captures the current brightness, and
        /// while dimmed it keeps the old restore point so the dimmed level isn't stored.
        /// </summary>
        public virtual void UpdateRestorePoint(IDimmableScreen source, bool isDimmed)
        {
            if (!isDimmed)
                CreateRestorePoint();
        }
    }
}
