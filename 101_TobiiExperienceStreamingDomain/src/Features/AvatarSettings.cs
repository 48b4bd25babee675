using System;

namespace Tobii.Experience.Streaming.Domain.Features
{
    /// <summary>
    /// Settings of the avatar shown in place of the camera image.
    /// </summary>
    public class AvatarSettings : IEquatable<AvatarSettings>
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// While the avatar is enabled, attention highlight is turned off.
        /// </summary>
        public bool DisableAttentionHighlight { get; set; }
        public string AvatarUrl { get; set; } = string.Empty;
        public bool UseEyePosition { get; set; }
        public bool AverageEyePositions { get; set; }

        public AvatarSettings()
        {
        }

        public AvatarSettings(AvatarSettings fromSettings)
        {
            Enabled = fromSettings.Enabled;
            DisableAttentionHighlight = fromSettings.DisableAttentionHighlight;
            AvatarUrl = fromSettings.AvatarUrl;
            UseEyePosition = fromSettings.UseEyePosition;
            AverageEyePositions = fromSettings.AverageEyePositions;
        }

        public bool Equals(AvatarSettings other)
        {
            if (other == null)
            {
                return false;
            }

            return Enabled == other.Enabled &&
                   DisableAttentionHighlight == other.DisableAttentionHighlight &&
                   AvatarUrl == other.AvatarUrl &&
                   UseEyePosition == other.UseEyePosition &&
                   AverageEyePositions == other.AverageEyePositions;
        }

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && Equals((AvatarSettings)obj);

        public override int GetHashCode() => (Enabled, DisableAttentionHighlight, AvatarUrl, UseEyePosition, AverageEyePositions).GetHashCode();
    }
}
