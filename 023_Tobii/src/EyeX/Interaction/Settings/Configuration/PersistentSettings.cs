using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// A class containing persistent settings. These must not be overwritten by code that set default settings.
    /// </summary>
    public class PersistentSettings : SettingsBase
    {
        /// <summary>
        /// Passes a null root to the base, so any read or write depends on how the base handles a
        /// missing root.
        /// </summary>
        public PersistentSettings() : base(null)
        {
        }

        /// <summary>
        /// Every setting below is persistent, so code that writes defaults must not overwrite it.
        /// </summary>
        public PersistentSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        /// <summary>
        /// The last known device capabilities.
        /// </summary>
        /// <value>
        /// The latest device capabilities.
        /// </value>
        [Setting("0", IsPersistent = true)]
        public virtual Int32 LatestDeviceCapabilities
        {
            // A default of "0" means no capabilities are known yet.
            get { return Convert.ToInt32(GetPropertyValue(nameof(LatestDeviceCapabilities))); }
            set
            {
                // Invariant culture keeps the stored number readable whatever the machine locale.
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(LatestDeviceCapabilities));
            }
        }
        /// <summary>
        /// Specify if Experience App has ever been opened.
        /// </summary>
        /// <value>
        /// If <c>true</c> indicates the Experience App has been lauched previosuly.
        /// </value>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean HasLaunchedExperienceApp
        {
            // The default "false" is lowercase, which Convert.ToBoolean still parses.
            get { return Convert.ToBoolean(GetPropertyValue(nameof(HasLaunchedExperienceApp))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(HasLaunchedExperienceApp));
            }
        }
        /// <summary>
        /// Specify if Windows Store has ever been opened.
        /// </summary>
        /// <value>
        /// If <c>true</c> indicates the Windows Store has been lauched previosuly.
        /// </value>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean HasLaunchedWindowsStore
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(HasLaunchedWindowsStore))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(HasLaunchedWindowsStore));
            }
        }
        /// <summary>
        /// A value indicating if the batter save mode toast notification has been displayed.
        /// </summary>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean BatterySaveToastShown
        {
            // Once set, the toast is not shown again, because the flag survives default resets.
            get { return Convert.ToBoolean(GetPropertyValue(nameof(BatterySaveToastShown))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(BatterySaveToastShown));
            }
        }
        /// <summary>
        /// A value OS Battery Saver has ever been turned info.
        /// </summary>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean BatterySaverActiveToastShown
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(BatterySaverActiveToastShown))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(BatterySaverActiveToastShown));
            }
        }
        /// <summary>
        /// A value indicating if the (temporary) orb saver un-dim screen toast notification has been displayed.
        /// </summary>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean UnDimScreenToastShown
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(UnDimScreenToastShown))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(UnDimScreenToastShown));
            }
        }
        /// <summary>
        /// A value indicating if the (temporary) orb saver un-blur screen toast notification has been displayed.
        /// </summary>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean UnBlurScreenToastShown
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(UnBlurScreenToastShown))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(UnBlurScreenToastShown));
            }
        }
        /// <summary>
        /// How often to report ambient light level statistics.
        /// </summary>
        [Setting("0.01:00:00", IsPersistent = true)]
        public TimeSpan AmbientLightLevelStatisticsReportInterval
        {
            // The default "0.01:00:00" parses as zero days and one hour, so reports are made
            // hourly.
            get { return TimeSpan.Parse(GetPropertyValue(nameof(AmbientLightLevelStatisticsReportInterval)), CultureInfo.InvariantCulture); }
            // Writes in the current culture but reads in the invariant culture, so both must agree
            // on the TimeSpan format.
            set { SetPropertyValue(value.ToString(), nameof(AmbientLightLevelStatisticsReportInterval)); }
        }

        /// <summary>
        /// Cached driver installation info to include in statistics reports.
        /// </summary>
        [Setting("", IsPersistent = true)]
        public string DriverInfoStatisticsData
        {
            // Empty by default until driver info has been cached.
            get { return GetPropertyValue(nameof(DriverInfoStatisticsData)); }
            set { SetPropertyValue(value, nameof(DriverInfoStatisticsData)); }
        }

        /// <summary>
        /// A value indicating if confirmation dialog for quitting should be skipped
        /// </summary>
        [Setting("false", IsPersistent = true)]
        public virtual Boolean SkipConfirmQuitDialog
        {
            // Once the user chooses to skip the dialog, the choice survives default resets.
            get { return Convert.ToBoolean(GetPropertyValue(nameof(SkipConfirmQuitDialog))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(SkipConfirmQuitDialog));
            }
        }
    }
}
