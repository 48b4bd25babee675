/*
 * Holds two settings classes over a UserSettings store. WindowsCoreSettings exposes feature
 * switches and timing values for the WindowsCore group. It builds five child settings objects,
 * including MapsSettings, around the same store instance, so they all see one set of values.
 * WindowSwitchSettings exposes the window-switch options, parsing stored text to bool, Size, Rect
 * and double and writing invariant-culture text back. Neither class caches values; every getter
 * parses the stored text on each read.
 */
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// WindowsCoreSettings
    /// </summary>
    public class WindowsCoreSettings : PropertyChangedBase
    {
        private readonly UserSettings _userSettings;

        public WindowsCoreSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            // Children are created once here with the same store. MapsSettings reads its paths
            // under WindowsCore.MapsSettings, so its values sit inside this group's stored tree.
            ActionCenterSettings = new ActionCenterSettings(userSettings);
            AltTabSettings = new AltTabSettings(userSettings);
            SnapAssistSettings = new SnapAssistSettings(userSettings);
            WinTabSettings = new WinTabSettings(userSettings);
            MapsSettings = new MapsSettings(userSettings);
        }

        /// <summary>
        /// Assigned only in the constructor; callers can read it but not replace it.
        /// </summary>
        public ActionCenterSettings ActionCenterSettings { get; private set; }

        public AltTabSettings AltTabSettings { get; private set; }

        public SnapAssistSettings SnapAssistSettings { get; private set; }

        public WinTabSettings WinTabSettings { get; private set; }

        public MapsSettings MapsSettings { get; private set; }

        [Setting("True")]
        public bool ApplicationSwitcherEnabled
        {
            // Convert.ToBoolean returns false for a null stored value and throws FormatException
            // on text other than True or False in any letter case.
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.ApplicationSwitcherEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.ApplicationSwitcherEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public bool MenusEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.MenusEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.MenusEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool TaskbarFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.TaskbarFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.TaskbarFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public bool SystemTrayUtilsFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.SystemTrayUtilsFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.SystemTrayUtilsFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("1000")]
        public int TaskbarInvalidationFrequencyMs
        {
            // int.Parse accepts plain digits, so "1000" gives 1000. A value with a decimal point,
            // or one beyond int range, throws instead of being rounded or clamped.
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.TaskbarInvalidationFrequencyMs)); }
            set { _userSettings.SetSetting<int>(x => x.WindowsCore.TaskbarInvalidationFrequencyMs, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public bool StartMenuFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.StartMenuFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.StartMenuFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool DesktopFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.DesktopFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.DesktopFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public bool CortanaFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.CortanaFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.CortanaFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("False")]
        public bool FileExplorerFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.FileExplorerFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.FileExplorerFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool TitleBarButtonsFeatureEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.TitleBarButtonsFeatureEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.TitleBarButtonsFeatureEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("750")]
        public int TitleBarButtonsPauseBetweenInvalidation
        {
            // Same integer handling as TaskbarInvalidationFrequencyMs; setting 750 writes "750".
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.TitleBarButtonsPauseBetweenInvalidation)); }
            set { _userSettings.SetSetting<int>(x => x.WindowsCore.TitleBarButtonsPauseBetweenInvalidation, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("True")]
        public bool HighlightsEnabled
        {
            get { return System.Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.WindowsCore.HighlightsEnabled)); }
            set { _userSettings.SetSetting<bool>(x => x.WindowsCore.HighlightsEnabled, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("50")]
        public int SystemTrayUtilsGazeAwareDelay
        {
            // The default "50" gives 50. Negative numbers are stored and read back unchanged,
            // since nothing here checks the range.
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.WindowsCore.SystemTrayUtilsGazeAwareDelay)); }
            set { _userSettings.SetSetting<int>(x => x.WindowsCore.SystemTrayUtilsGazeAwareDelay, value.ToString(CultureInfo.InvariantCulture)); }
        }
    }

    /// <summary>
    /// Window-switch counterpart of DesktopSwitchSettings. It uses the same property pattern and
    /// adds a title-bar height and an activation-zone rectangle, all stored under the WindowSwitch
    /// path.
    /// </summary>
    public class WindowSwitchSettings : PropertyChangedBase
    {
        /// <summary>
        /// No values are held locally; every property reads and writes through this store.
        /// </summary>
        private readonly UserSettings _userSettings;

        public WindowSwitchSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        [Setting("False")]
        public bool Enabled
        {
            get
            {
                bool enabled;
                // TryParse keeps a null, empty or malformed stored value from throwing: ok is
                // false and the flag reads as false. The other properties here throw on bad text.
                var ok = bool.TryParse(_userSettings.GetSetting<bool>(x => x.WindowSwitch.Enabled), out enabled);
                return ok && enabled;
            }
            set
            {
                // Writes "True" or "False" and then raises the change notification, the only
                // property in this class that does so. The notification comes after the write, so
                // listeners that re-read Enabled get the new value.
                _userSettings.SetSetting<bool>(x => x.WindowSwitch.Enabled, value.ToString());
                NotifyOfPropertyChange("Enabled");
            }
        }

        [Setting("100,100")]
        public System.Windows.Size FixationRegionSize
        {
            // Size.Parse reads "width,height", so the default "100,100" gives 100 by 100. A
            // negative dimension makes Size throw ArgumentException.
            get { return System.Windows.Size.Parse(_userSettings.GetSetting<System.Windows.Size>(x => x.WindowSwitch.FixationRegionSize)); }
            set { _userSettings.SetSetting<System.Windows.Size>(x => x.WindowSwitch.FixationRegionSize, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("100,100")]
        public System.Windows.Size SnapBoundsGazeAwareInflateSize
        {
            get { return System.Windows.Size.Parse(_userSettings.GetSetting<System.Windows.Size>(x => x.WindowSwitch.SnapBoundsGazeAwareInflateSize)); }
            set { _userSettings.SetSetting<System.Windows.Size>(x => x.WindowSwitch.SnapBoundsGazeAwareInflateSize, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("31")]
        public double TitleBarHeight
        {
            // Invariant parsing reads "31" as 31.0 and keeps a decimal point valid on
            // comma-decimal locales, matching the invariant text the setter writes.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowSwitch.TitleBarHeight), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowSwitch.TitleBarHeight, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("0, -10, 0, 51")]
        public System.Windows.Rect WindowActivationZoneDefinition
        {
            // Rect.Parse reads x, y, width and height in that order, so the default "0, -10, 0,
            // 51" gives X 0, Y -10, width 0 and height 51. A negative offset is allowed, but a
            // negative width or height throws ArgumentException.
            get { return System.Windows.Rect.Parse(_userSettings.GetSetting<System.Windows.Rect>(x => x.WindowSwitch.WindowActivationZoneDefinition)); }
            // ToString with the invariant culture writes the rectangle back as "0,-10,0,51", a
            // form Rect.Parse can read again.
            set { _userSettings.SetSetting<System.Windows.Rect>(x => x.WindowSwitch.WindowActivationZoneDefinition, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("300")]
        public double SnapActivationTimeMs
        {
            // Parsed as a double, so a fractional value such as "300.5" is kept as 300.5 rather
            // than rejected.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowSwitch.SnapActivationTimeMs), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowSwitch.SnapActivationTimeMs, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("800")]
        public double VisibleBeginDurationMs
        {
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowSwitch.VisibleBeginDurationMs), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowSwitch.VisibleBeginDurationMs, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("100")]
        public double VisibleEndDurationMs
        {
            // Same invariant double handling: the default "100" reads as 100.0. Nothing here ties
            // this value to VisibleBeginDurationMs or enforces an order between the two.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowSwitch.VisibleEndDurationMs), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowSwitch.VisibleEndDurationMs, value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}
