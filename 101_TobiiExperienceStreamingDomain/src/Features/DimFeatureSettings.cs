using System;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;

namespace Tobii.Experience.Streaming.Domain.Features
{
    /// <summary>
    /// Plain settings holder with no validation; defaults apply only when a caller leaves a
    /// property unset.
    /// </summary>
    public class DimFeatureSettings : IEquatable<DimFeatureSettings>
    {
        public DimFeatureSettings()
        {
        }

        /// <summary>
        /// The HID settings and restore points are copied, not shared with the source.
        /// </summary>
        public DimFeatureSettings(DimFeatureSettings fromSettings)
        {
            DimTimeOut = fromSettings.DimTimeOut;
            CheckHidInputInterval = fromSettings.CheckHidInputInterval;
            InputPresentToAbsentTime = fromSettings.InputPresentToAbsentTime;
            UndimAnimationDuration = fromSettings.UndimAnimationDuration;
            DimAnimationDuration = fromSettings.DimAnimationDuration;
            ScreenDimmer = fromSettings.ScreenDimmer;
            HidStatusStreamSettings = new HidStatusStreamSettings(fromSettings.HidStatusStreamSettings);
            BrightnessRestorePoints = new BrightnessRestorationData(fromSettings.BrightnessRestorePoints);
        }

        public TimeSpan DimTimeOut { get; set; } = TimeSpan.FromSeconds(15);
        public TimeSpan CheckHidInputInterval { get; set; } = TimeSpan.FromMilliseconds(250);
        /// <summary>
        /// Default 6000 ms at a 250 ms check interval spans 24 input checks.
        /// </summary>
        public TimeSpan InputPresentToAbsentTime { get; set; } = TimeSpan.FromMilliseconds(6000);
        public TimeSpan UndimAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(200);
        public TimeSpan DimAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(600);
        /// <summary>
        /// No default, so this stays null unless assigned.
        /// </summary>
        public IScreenDimmer ScreenDimmer { get; set; }
        public HidStatusStreamSettings HidStatusStreamSettings { get; set; } = new HidStatusStreamSettings();
        /// <summary>
        /// Brightness to restore each screen to at the dimmer's first start.
        /// </summary>
        public BrightnessRestorationData BrightnessRestorePoints { get; set; } = new BrightnessRestorationData();

        public bool Equals(DimFeatureSettings other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            return DimTimeOut == other.DimTimeOut &&
                   CheckHidInputInterval == other.CheckHidInputInterval &&
                   InputPresentToAbsentTime == other.InputPresentToAbsentTime &&
                   UndimAnimationDuration == other.UndimAnimationDuration &&
                   DimAnimationDuration == other.DimAnimationDuration &&
                   ReferenceEquals(ScreenDimmer, other.ScreenDimmer) &&
                   HidStatusStreamSettings.Equals(other.HidStatusStreamSettings) &&
                   BrightnessRestorePoints.Count == other.BrightnessRestorePoints.Count &&
                   BrightnessRestorePoints.All(p => other.BrightnessRestorePoints.TryGetValue(p.Key, out var v) && v.Equals(p.Value));
        }

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && Equals((DimFeatureSettings)obj);

        public override int GetHashCode() => (DimTimeOut, UndimAnimationDuration, DimAnimationDuration, HidStatusStreamSettings).GetHashCode();
    }
}
