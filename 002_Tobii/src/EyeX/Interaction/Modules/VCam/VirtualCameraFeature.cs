/*
 * Runs the virtual camera while the feature is active. On start it subscribes to user-settings
 * changes and camera-activity events, pushes a full settings snapshot built from user settings to
 * the streaming feature API, then starts the camera. Each settings change rebuilds and resends the
 * whole snapshot. Camera activity sets or clears a battery-saver ignore flag, and halting stops
 * the camera and clears that flag. The privacy background image falls back to a default image file
 * when the configured one is missing.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.BatterySaverMode;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Api;
using Tobii.Experience.Streaming.Domain.Features;
using Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput;
using Tobii.Tech.NETCommon.IO;

namespace Tobii.EyeX.Interaction.Modules.VCam
{
    public class VirtualCameraFeature : RunnableBase
    {
        internal const int ImageWidth = 1280;
        internal const int ImageHeight = 720;

        const string default_image_file = "default_bkg.jpg";
        readonly IFileSystem _fileSystem;
        readonly IUserSettings _userSettings;
        readonly IFeatureApi _featureApi;
        readonly IBatterySaverModeHandler _batterySaverHandler;

        protected override string FeatureName => "Virtual Camera";

        public VirtualCameraFeature(IUserSettings userSettings, IFileSystem fileSystem, IFeatureApi featureApi, IBatterySaverModeHandler batterySaverHandler)
            :base(null)
        {
            _userSettings = userSettings;
            _fileSystem = fileSystem;
            _featureApi = featureApi;
            _batterySaverHandler = batterySaverHandler;
        }

        protected override async Task OnRun()
        {
            this.LogDebug($"Activated {FeatureName}");
            // Handlers are attached before the first settings push and before Start, so a settings
            // change or activity event that arrives during startup is still handled.
            _userSettings.SettingsUpdated += UserSettingsUpdated;
            _featureApi.VirtualCameraFeature.VirtualCameraActive += OnVirtualCameraActive;
            await UpdateVirtualCameraFeatureSettings();
            await _featureApi.VirtualCameraFeature.Start();
        }

        protected override async Task OnHalt()
        {
            this.LogDebug($"Deactivated {FeatureName}");
            // Handlers are detached before Stop, so settings changes or activity events during
            // shutdown no longer reach the feature API or the battery-saver handler.
            _userSettings.SettingsUpdated -= UserSettingsUpdated;
            _featureApi.VirtualCameraFeature.VirtualCameraActive -= OnVirtualCameraActive;
            // to make sure no conditions are messed up, we'll always simulate VCam becoming inactive no matter what actually happened
            await _featureApi.VirtualCameraFeature.Stop();
            OnVirtualCameraActive(this, false);
        }

        async Task UserSettingsUpdated(object sender, Settings.Framework.SettingsUpdatedEventArgs e)
        {
            await UpdateVirtualCameraFeatureSettings();
        }

        void OnVirtualCameraActive(object sender, bool cameraActive)
        {
            // we don't want to react to state change events, since neither OnRun nor OnHalt are guaranteed to be called
            // instead, we simply put the flag on or off every time VCam state changes
            if (cameraActive)
            {
                _batterySaverHandler.AddIgnoreFlag(BatterySaverIgnore.VCam);
            }
            else
            {
                // The flag is cleared here both on a real inactive event and on the simulated one
                // that OnHalt sends after stopping the camera.
                _batterySaverHandler.RemoveIgnoreFlag(BatterySaverIgnore.VCam);
            }
        }

        async Task UpdateVirtualCameraFeatureSettings()
        {
            // Each call builds a complete settings object from the current user settings, so any
            // single change resends everything. The HID timings come from the presence aggregator
            // settings, not from the VCam section. The lowering factor is the complement of the
            // lowest intensity: a LowestIntensity of 0.3 gives 0.7. Fade-in and fade-out both use
            // BackgroundImageFadeTimeMs.
            await _featureApi.VirtualCameraFeature
                .UpdateSetting(new VirtualCameraSettings
                {
                    Avatar = new AvatarSettings
                    {
                        Enabled = _userSettings.VCam.Avatar.Enabled,
                        DisableAttentionHighlight = _userSettings.VCam.Avatar.DisableAttentionHighlight,
                        AvatarUrl = _userSettings.VCam.Avatar.AvatarUrl
                    },
                    PrivacyScreen = new VirtualCameraPrivacyScreenSettings()
                    {

                        Enabled = _userSettings.VCam.Privacy.Enabled,
                        BackgroundImage = GetBackgroundImageFileName(),
                        HidStatusStreamSettings = new HidStatusStreamSettings()
                        {
                            CheckInputInterval = _userSettings.Presence.PresenceAggregator.CheckInputInterval,
                            InputPresentToAbsentTime = _userSettings.Presence.PresenceAggregator.InputPresentToAbsentDuration
                        },
                        PrivacyScreenFadeInAnimationDuration = System.TimeSpan.FromMilliseconds(_userSettings.VCam.Privacy.BackgroundImageFadeTimeMs),
                        PrivacyScreenFadeOutAnimationDuration = System.TimeSpan.FromMilliseconds(_userSettings.VCam.Privacy.BackgroundImageFadeTimeMs)
                    },
                    AttentionHighlight = new AttentionHighlightSettings()
                    {
                        Enabled = _userSettings.VCam.Collaboration.Enabled,
                        IntensityAlsoFadeTowardBlack = _userSettings.VCam.Collaboration.LoweringIntensityAlsoFadesTowardsBlack,
                        IntensityAnimationDuration = System.TimeSpan.FromMilliseconds(_userSettings.VCam.Collaboration.ImageIntensityChangeTimeMs),
                        IntensityLoweringFactor = (float)(1 - _userSettings.VCam.Collaboration.LowestIntensity),
                        ZoomAnimationDuration = System.TimeSpan.FromMilliseconds(_userSettings.VCam.Collaboration.ImageZoomTimeMs),
                        ZoomScale = (float)_userSettings.VCam.Collaboration.ZoomScale,
                        HighlightOnAttention = _userSettings.VCam.Collaboration.AttentionHighlightEnabled
                    }
                });
        }

        string GetBackgroundImageFileName()
        {
            // Fallback order: first the configured file if it is set and exists, then the default
            // image under the common application data folder, then the default image in the
            // application base directory.
            if (string.IsNullOrEmpty(_userSettings.VCam.Privacy.BackgroundImageFile) || !_fileSystem.FileExists(_userSettings.VCam.Privacy.BackgroundImageFile))
            {
                string filePath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Tobii", @"Tobii Interaction", default_image_file);
                if (_fileSystem.FileExists(filePath))
                {
                    // A default that is found is written back into the user setting, so later
                    // calls find an existing configured file and skip the search.
                    return _userSettings.VCam.Privacy.BackgroundImageFile = filePath;
                }
                else
                {
                    filePath = AppDomain.CurrentDomain.BaseDirectory + default_image_file;
                    if (_fileSystem.FileExists(filePath))
                    {
                        return _userSettings.VCam.Privacy.BackgroundImageFile = filePath;
                    }
                }
            }
            // When neither default exists, the configured value is returned unchanged, even if it
            // is empty or names a missing file.
            return _userSettings.VCam.Privacy.BackgroundImageFile;
        }
    }
}
