/*
 * Exposes stored desktop-switch options as typed properties over a UserSettings store. Each getter
 * fetches the stored text for one path with GetSetting and parses it to bool, Size or double. Each
 * setter formats the value back to text with SetSetting. Nothing is cached, so every read sees the
 * current stored value. The Setting attributes carry text in the same form the getters parse.
 */
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class DesktopSwitchSettings : PropertyChangedBase
    {
        /// <summary>
        /// No values are held locally; every property reads and writes through this store.
        /// </summary>
        private readonly UserSettings _userSettings;

        public DesktopSwitchSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        [Setting("False")]
        public bool Enabled
        {
            get
            {
                // TryParse is used instead of Parse, so a null, empty or malformed stored value
                // does not throw: for example "yes" leaves ok false, and the flag reads as false.
                bool enabled;
                var ok = bool.TryParse(_userSettings.GetSetting<bool>(x => x.DesktopSwitch.Enabled), out enabled);
                return ok && enabled;
            }
            set
            {
                // bool.ToString gives "True" or "False" in every culture, which matches the
                // attribute text. This setter is the only one in the class that raises a change
                // notification.
                _userSettings.SetSetting<bool>(x => x.DesktopSwitch.Enabled, value.ToString());
                NotifyOfPropertyChange("Enabled");
            }
        }

        [Setting("100,100")]
        public System.Windows.Size FixationRegionSize
        {
            // Size.Parse reads "width,height", so "100,100" gives 100 by 100. The setter's
            // invariant ToString writes the same form, so values round-trip.
            get { return System.Windows.Size.Parse(_userSettings.GetSetting<System.Windows.Size>(x => x.DesktopSwitch.FixationRegionSize)); }
            set { _userSettings.SetSetting<System.Windows.Size>(x => x.DesktopSwitch.FixationRegionSize, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("100,100")]
        public System.Windows.Size SnapBoundsGazeAwareInflateSize
        {
            get { return System.Windows.Size.Parse(_userSettings.GetSetting<System.Windows.Size>(x => x.DesktopSwitch.SnapBoundsGazeAwareInflateSize)); }
            set { _userSettings.SetSetting<System.Windows.Size>(x => x.DesktopSwitch.SnapBoundsGazeAwareInflateSize, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("100")]
        public double ActivationRegionWidth
        {
            // The value is parsed with the invariant culture to match how the setter writes it. So
            // "100" gives 100.0, and a decimal point stays a point whatever the user's locale.
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.DesktopSwitch.ActivationRegionWidth), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.DesktopSwitch.ActivationRegionWidth, value.ToString(CultureInfo.InvariantCulture)); }
        }

        [Setting("300")]
        public double SnapActivationTimeMs
        {
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.DesktopSwitch.SnapActivationTimeMs), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.DesktopSwitch.SnapActivationTimeMs, value.ToString(CultureInfo.InvariantCulture)); }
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
            get { return double.Parse(_userSettings.GetSetting<double>(x => x.WindowSwitch.VisibleEndDurationMs), CultureInfo.InvariantCulture); }
            set { _userSettings.SetSetting<double>(x => x.WindowSwitch.VisibleEndDurationMs, value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}
