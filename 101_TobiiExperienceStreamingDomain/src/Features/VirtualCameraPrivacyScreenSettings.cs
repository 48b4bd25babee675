/*
 * Holds the privacy screen options for the virtual camera, with a copy constructor and value
 * equality over all six properties so VirtualCameraFeature can tell which parts changed. The
 * internal members (HID status settings, activation timeout and fade durations) are copied and
 * compared like the public ones, so a change to any of them counts as a change.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public class VirtualCameraPrivacyScreenSettings : IEquatable<VirtualCameraPrivacyScreenSettings>
    {
        public bool Enabled { get; set; }

        public string BackgroundImage { get; set; } = string.Empty;
        internal HidStatusStreamSettings HidStatusStreamSettings { get; set; } = new HidStatusStreamSettings();
        internal TimeSpan ActivateTimeout { get; set; } = TimeSpan.FromSeconds(1);
        internal TimeSpan PrivacyScreenFadeInAnimationDuration { get; set; } = TimeSpan.FromSeconds(0.5);
        internal TimeSpan PrivacyScreenFadeOutAnimationDuration { get; set; } = TimeSpan.FromSeconds(0.25);

        public VirtualCameraPrivacyScreenSettings()
        {
        }

        /// <summary>
        /// HidStatusStreamSettings is copied through its own copy constructor, so the new instance
        /// does not share it with the source. The other members are bools, strings and TimeSpans
        /// and are assigned directly.
        /// </summary>
        public VirtualCameraPrivacyScreenSettings(VirtualCameraPrivacyScreenSettings fromSettings)
        {
            Enabled = fromSettings.Enabled;
            BackgroundImage = fromSettings.BackgroundImage;
            HidStatusStreamSettings = new HidStatusStreamSettings(fromSettings.HidStatusStreamSettings);
            ActivateTimeout = fromSettings.ActivateTimeout;
            PrivacyScreenFadeInAnimationDuration = fromSettings.PrivacyScreenFadeInAnimationDuration;
            PrivacyScreenFadeOutAnimationDuration = fromSettings.PrivacyScreenFadeOutAnimationDuration;
        }

        /// <summary>
        /// Members are compared in order and the check stops at the first difference;
        /// BackgroundImage uses ordinal string equality.
        /// </summary>
        public bool Equals(VirtualCameraPrivacyScreenSettings other)
        {
            if (other == null)
            {
                return false;
            }

            return Enabled == other.Enabled &&
                   BackgroundImage.Equals(other.BackgroundImage) &&
                   HidStatusStreamSettings.Equals(other.HidStatusStreamSettings) &&
                   ActivateTimeout.Equals(other.ActivateTimeout) &&
                   PrivacyScreenFadeInAnimationDuration.Equals(other.PrivacyScreenFadeInAnimationDuration) &&
                   PrivacyScreenFadeOutAnimationDuration.Equals(other.PrivacyScreenFadeOutAnimationDuration);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Types must match exactly, so an instance of a derived type never equals a base
            // instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VirtualCameraPrivacyScreenSettings)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same six members Equals compares, so equal settings hash alike when
            // their member hashes agree.
            return (Enabled, BackgroundImage, HidStatusStreamSettings, ActivateTimeout, PrivacyScreenFadeInAnimationDuration, PrivacyScreenFadeOutAnimationDuration).GetHashCode();
        }
    }
}
