using System;

namespace Tobii.Experience.Streaming.Domain.Features
{
    /// <summary>
    /// Settings of the virtual camera's attention highlight: the image zooms in on the user while
    /// they look at the tracked screen, and its intensity is lowered while they look away.
    /// </summary>
    public class AttentionHighlightSettings : IEquatable<AttentionHighlightSettings>
    {
        public bool Enabled { get; set; }
        public bool HighlightOnAttention { get; set; }
        public float ZoomScale { get; set; } = 1.5f;
        public TimeSpan ZoomAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// How much of the intensity is taken away while the user looks away: 0 keeps it, 1 takes
        /// it all.
        /// </summary>
        public float IntensityLoweringFactor { get; set; } = 0.5f;
        public bool IntensityAlsoFadeTowardBlack { get; set; }
        public TimeSpan IntensityAnimationDuration { get; set; } = TimeSpan.FromMilliseconds(500);
        public SmartFramingSettings SmartFramingSettings { get; set; } = new SmartFramingSettings();

        public AttentionHighlightSettings()
        {
        }

        public AttentionHighlightSettings(AttentionHighlightSettings fromSettings)
        {
            Enabled = fromSettings.Enabled;
            HighlightOnAttention = fromSettings.HighlightOnAttention;
            ZoomScale = fromSettings.ZoomScale;
            ZoomAnimationDuration = fromSettings.ZoomAnimationDuration;
            IntensityLoweringFactor = fromSettings.IntensityLoweringFactor;
            IntensityAlsoFadeTowardBlack = fromSettings.IntensityAlsoFadeTowardBlack;
            IntensityAnimationDuration = fromSettings.IntensityAnimationDuration;
            SmartFramingSettings = new SmartFramingSettings(fromSettings.SmartFramingSettings);
        }

        public bool Equals(AttentionHighlightSettings other)
        {
            if (other == null)
            {
                return false;
            }

            return Enabled == other.Enabled &&
                   HighlightOnAttention == other.HighlightOnAttention &&
                   ZoomScale.Equals(other.ZoomScale) &&
                   ZoomAnimationDuration == other.ZoomAnimationDuration &&
                   IntensityLoweringFactor.Equals(other.IntensityLoweringFactor) &&
                   IntensityAlsoFadeTowardBlack == other.IntensityAlsoFadeTowardBlack &&
                   IntensityAnimationDuration == other.IntensityAnimationDuration &&
                   SmartFramingSettings.Equals(other.SmartFramingSettings);
        }

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && Equals((AttentionHighlightSettings)obj);

        public override int GetHashCode() => (Enabled, HighlightOnAttention, ZoomScale, ZoomAnimationDuration, IntensityLoweringFactor,
            IntensityAlsoFadeTowardBlack, IntensityAnimationDuration, SmartFramingSettings).GetHashCode();
    }

    /// <summary>
    /// Smart framing keeps every detected user in the picture, with the given margins (fractions
    /// of the image), zooming in while the user looks at the tracked screen and out while not.
    /// </summary>
    public class SmartFramingSettings : IEquatable<SmartFramingSettings>
    {
        public bool Enabled { get; set; }
        public float SmartFramingXMargin { get; set; } = 0.1f;
        public float SmartFramingYMargin { get; set; } = 0.1f;
        public float ZoomedInScale { get; set; } = 1.5f;
        public float ZoomedOutScale { get; set; } = 1.0f;

        public SmartFramingSettings()
        {
        }

        public SmartFramingSettings(SmartFramingSettings fromSettings)
        {
            Enabled = fromSettings.Enabled;
            SmartFramingXMargin = fromSettings.SmartFramingXMargin;
            SmartFramingYMargin = fromSettings.SmartFramingYMargin;
            ZoomedInScale = fromSettings.ZoomedInScale;
            ZoomedOutScale = fromSettings.ZoomedOutScale;
        }

        public bool Equals(SmartFramingSettings other)
        {
            if (other == null)
            {
                return false;
            }

            return Enabled == other.Enabled &&
                   SmartFramingXMargin.Equals(other.SmartFramingXMargin) &&
                   SmartFramingYMargin.Equals(other.SmartFramingYMargin) &&
                   ZoomedInScale.Equals(other.ZoomedInScale) &&
                   ZoomedOutScale.Equals(other.ZoomedOutScale);
        }

        public override bool Equals(object obj) => obj != null && obj.GetType() == GetType() && Equals((SmartFramingSettings)obj);

        public override int GetHashCode() => (Enabled, SmartFramingXMargin, SmartFramingYMargin, ZoomedInScale, ZoomedOutScale).GetHashCode();
    }
}
