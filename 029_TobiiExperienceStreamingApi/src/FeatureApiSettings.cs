/*
 * Groups the per-feature settings, each starting as a fresh default instance. The copy constructor
 * builds new sub-settings from the source's through their own copy constructors, so the copy holds
 * none of the source's sub-settings objects. Only code in this assembly can read or set the
 * foveated privacy section.
 */
#nullable enable
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Api
{
    public class FeatureApiSettings
    {
        public DimFeatureSettings  DimFeatureSettings  { get; set; } = new DimFeatureSettings();
        public PrivacyFeatureSettings  PrivacyFeatureSettings  { get; set; } = new PrivacyFeatureSettings();
        public VirtualCameraSettings VirtualCameraSettings { get; set; } = new VirtualCameraSettings();
        internal FoveatedPrivacyFeatureSettings FoveatedPrivacyFeatureSettings { get; set; } = new FoveatedPrivacyFeatureSettings();
        public FeatureApiSettings() { }
        /// <summary>
        /// Dereferences fromSettings directly, so a null source throws NullReferenceException.
        /// </summary>
        public FeatureApiSettings(FeatureApiSettings fromSettings)
        {
            DimFeatureSettings = new DimFeatureSettings(fromSettings.DimFeatureSettings);
            PrivacyFeatureSettings = new PrivacyFeatureSettings(fromSettings.PrivacyFeatureSettings);
            VirtualCameraSettings = new VirtualCameraSettings(fromSettings.VirtualCameraSettings);
            FoveatedPrivacyFeatureSettings = new FoveatedPrivacyFeatureSettings(fromSettings.FoveatedPrivacyFeatureSettings);
        }
    }
}
