/*
 * Groups the avatar, privacy screen and attention highlight settings into one value with deep
 * copying and part-wise equality.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public class VirtualCameraSettings : IEquatable<VirtualCameraSettings>
    {
        public AvatarSettings Avatar { get; set; } = new AvatarSettings();
        public VirtualCameraPrivacyScreenSettings PrivacyScreen { get; set; } = new VirtualCameraPrivacyScreenSettings();
        public AttentionHighlightSettings AttentionHighlight { get; set; } = new AttentionHighlightSettings();

        public VirtualCameraSettings()
        {
        }

        /// <summary>
        /// Each part is copied through its own copy constructor, so UpdateSetting can change the
        /// copy's parts without touching the caller's object.
        /// </summary>
        public VirtualCameraSettings(VirtualCameraSettings fromSettings)
        {
            Avatar = new AvatarSettings(fromSettings.Avatar);
            PrivacyScreen = new VirtualCameraPrivacyScreenSettings(fromSettings.PrivacyScreen);
            AttentionHighlight = new AttentionHighlightSettings(fromSettings.AttentionHighlight);
        }

        /// <summary>
        /// Equal only when all three parts are equal by their own Equals.
        /// </summary>
        public bool Equals(VirtualCameraSettings other)
        {
            if (other == null)
            {
                return false;
            }

            return Avatar.Equals(other.Avatar) &&
                PrivacyScreen.Equals(other.PrivacyScreen) &&
                AttentionHighlight.Equals(other.AttentionHighlight);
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

            // Types must match exactly, as in the privacy screen settings.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VirtualCameraSettings)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same three parts that Equals compares.
            return (Avatar, PrivacyScreen, AttentionHighlight).GetHashCode();
        }
    }
}
