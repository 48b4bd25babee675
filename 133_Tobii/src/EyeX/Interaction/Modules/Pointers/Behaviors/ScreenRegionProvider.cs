using System;
using System.Linq;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Keeps the desktop regions of the current screens (built by the DesktopRegionFunc), rebuilt when the tracked
    /// display configuration changes. A region is selected from head yaw: turning past the yaw threshold moves to
    /// the neighbouring region of the same screen (a positive yaw turns left).
    /// </summary>
    public sealed class ScreenRegionProvider : DisposableBase, IScreenRegionProvider
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly DesktopRegionFunc _desktopRegionFunc;
        private readonly IUserSettings _userSettings;
        private readonly object _lock = new object();
        private DesktopRegions _regions;

        public event EventHandler RegionsChanged = delegate { };

        public ScreenRegionProvider(IEyeTrackingScreenProvider eyeTrackingScreenProvider, DesktopRegionFunc desktopRegionFunc, IUserSettings userSettings)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _desktopRegionFunc = desktopRegionFunc;
            _userSettings = userSettings;
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += OnTrackedDisplaySettingsChanged;
        }

        private DesktopRegions Regions
        {
            get
            {
                lock (_lock)
                {
                    if (_regions == null)
                    {
                        var current = _eyeTrackingScreenProvider.Current;
                        _regions = current.HasScreens
                            ? _desktopRegionFunc(current.Screens, _eyeTrackingScreenProvider.TrackedScreen())
                            : new DesktopRegions();
                    }
                    return _regions;
                }
            }
        }

        public IScreenRegion GetRegionFromPoint(Vector2 position)
        {
            return Regions.ScreenRegions.FirstOrDefault(r => r.WorkArea.Contains(position));
        }

        public IScreenRegion Get(string displayDeviceName, Vector2 point)
        {
            var screenRegions = displayDeviceName == null ? null : Regions.GetRegionsForScreen(displayDeviceName);
            if (screenRegions == null || screenRegions.Regions.Count == 0)
            {
                return null;
            }

            // The region under the point, else the one whose centre is nearest to it.
            return screenRegions.Regions.FirstOrDefault(r => r.WorkArea.Contains(point))
                   ?? screenRegions.Regions.OrderBy(r => (r.WorkArea.Center - point).LengthSquared()).First();
        }

        public IScreenRegion SelectRegion(IScreenRegion current, Vector2 deltaAngle, string deviceName)
        {
            var screenRegions = deviceName == null ? null : Regions.GetRegionsForScreen(deviceName);
            if (screenRegions == null || screenRegions.Regions.Count == 0)
            {
                return null;
            }

            var ordered = screenRegions.Regions.OrderBy(r => r.WorkArea.X).ToList();
            var index = ordered.FindIndex(r => r.ScreenId == current?.ScreenId);
            if (index < 0)
            {
                return Get(deviceName, current?.WorkArea.Center ?? ordered[0].WorkArea.Center);
            }

            var settings = _userSettings.Pointers.WindowsLookToMove;
            var yawThreshold = screenRegions.IsTrackedScreen ? settings.YawDegreesPrimary : settings.YawDegrees;
            var yaw = deltaAngle.Y;
            if (Math.Abs(yaw) < yawThreshold)
            {
                return ordered[index];
            }

            var next = yaw > 0 ? index - 1 : index + 1;
            return next >= 0 && next < ordered.Count ? ordered[next] : ordered[index];
        }

        private void OnTrackedDisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            lock (_lock)
            {
                _regions = null;
            }
            RegionsChanged(this, EventArgs.Empty);
        }

        protected override void DisposeManagedResources()
        {
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= OnTrackedDisplaySettingsChanged;
        }
    }
}
