/*
 * Sets up statistics recording with the user settings and the "EyeX" tag, then records the screen
 * setup one minute later. The delayed step records the primary display's name, then the name and
 * bounds of each display, then the tracked screen's DPI, name, device bounds and physical size.
 * Init must run first, because LogScreenSetup is only reached through the continuation it
 * schedules.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Statistics.Client.Recorders;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public class StatisticsManager
    {
        private readonly IUserSettings _settings;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;

        public StatisticsManager(IUserSettings settings, IEyeTrackingScreenProvider eyeTrackingScreenProvider)
        {
            _settings = settings;
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
        }

        public void Init()
        {
            StatisticsHelper.Init(_settings, "EyeX");
            CommonRecorders.Create(StatisticRecorder.Statistics);

            // Init returns at once without awaiting this task, so an exception thrown in
            // LogScreenSetup stays inside the continuation task and never reaches Init's caller.
            Task.Delay(TimeSpan.FromMinutes(1))
                .ContinueWith(x => LogScreenSetup());
        }

        private void LogScreenSetup()
        {
            StatisticRecorder.Record("settings.system.screen.primary", Screen.PrimaryScreen.DeviceName);
            // Each attached display gives one record whose values come in a fixed order: name, X,
            // Y, width, height. For example, two monitors produce two
            // "settings.system.screen.info" records.
            foreach (var screen in Screen.AllScreens)
            {
                var bounds = screen.Bounds;
                StatisticRecorder.Record("settings.system.screen.info",
                    screen.DeviceName,
                    bounds.X,
                    bounds.Y,
                    bounds.Width,
                    bounds.Height
                );
            }

            var trackedScreen = _eyeTrackingScreenProvider.TrackedScreen;
            var deviceBounds = trackedScreen.DeviceBounds;
            StatisticRecorder.Record("settings.system.trackedscreen.info",
                trackedScreen.MonitorDpi.X,
                trackedScreen.MonitorDpi.Y,
                trackedScreen.DeviceName,
                deviceBounds.X,
                deviceBounds.Y,
                deviceBounds.Width,
                deviceBounds.Height,
                trackedScreen.PhysicalDimensions.Width,
                trackedScreen.PhysicalDimensions.Height
            );
        }
    }
}
