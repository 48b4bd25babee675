/*
 * Exposes a group of user settings as bindable properties. Each property reads and writes its
 * string value through the shared UserSettings, under a key built from the lambda path. Getters
 * convert the stored or default string to bool or int, and setters store value.ToString() and
 * raise change notification for that property. When UserSettings reports an update, Refresh
 * re-notifies all properties so that bound views read them again.
 */
namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    using System;
    using Framework;

    public class ExposeSettings : Caliburn.Micro.PropertyChangedBase
    {
        private readonly UserSettings _userSettings;

        public ExposeSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }

        [Setting("False")]
        public bool Enabled
        {
            // With nothing stored, GetSetting falls back to the [Setting] default, so this gives
            // Convert.ToBoolean("False") = false. A stored string other than True/False (in any
            // case) throws FormatException.
            get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Expose.Enabled)); }
            set
            {
                _userSettings.SetSetting<bool>(x => x.Expose.Enabled, value.ToString());
                NotifyOfPropertyChange("Enabled");
            }
        }

        [Setting("ALT+Tab")]
        public string Shortcut
        {
            get { return _userSettings.GetSetting<string>(x => x.Expose.Shortcut); }
            set
            {
                _userSettings.SetSetting<string>(x => x.Expose.Shortcut, value);
                NotifyOfPropertyChange("Shortcut");
            }
        }

        [Setting("1500")]
        public int MoveSuppressionTime
        {
            // int.Parse throws on a stored value that is not a whole number. An unset key reads as
            // 1500, taken from the attribute.
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.Expose.MoveSuppressionTime)); }
        }

        [Setting("500")]
        public int OpenSuppressionTime
        {
            get { return int.Parse(_userSettings.GetSetting<int>(x => x.Expose.OpenSuppressionTime)); }
        }

        [Setting("False")]
        public bool EnableTouchpad
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Expose.EnableTouchpad)); }
            set
            {
                _userSettings.SetSetting<bool>(x => x.Expose.EnableTouchpad, value.ToString());
                NotifyOfPropertyChange("EnableTouchpad");
            }
        }

        [Setting("False")]
        public bool DebugModeEnabled
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Expose.DebugModeEnabled)); }
        }
    }

}
