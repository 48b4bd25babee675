/*
 * Exposes the button-warp options of cursor acceleration as bindable properties over a
 * UserSettings store that keeps every value as text. Each getter reads and converts on every
 * access, with nothing cached here, and each setter writes the text form back before raising a
 * change notification.
 */
using System;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class ButtonWarpSettings : PropertyChangedBase
    {
        /// <summary>
        /// CursorAccelerationSettings hands this same instance to its sibling settings objects.
        /// </summary>
        private readonly UserSettings _userSettings;

        public ButtonWarpSettings(UserSettings userSettings) 
        {
            _userSettings = userSettings;
        }

        /// <summary>
        /// bool.ToString yields "True" or "False", which Convert.ToBoolean reads back in any letter
        /// case; other stored text makes the getter throw FormatException.
        /// </summary>
        [Setting("False")]
        public bool Enabled { get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.ButtonWarp.Enabled)); } 
            set
            {
                _userSettings.SetSetting(x => x.CursorAcceleration.ButtonWarp.Enabled, value.ToString());
                // Raised after the write, so a listener that reads Enabled in response already
                // sees the new value.
                NotifyOfPropertyChange("Enabled");
            }
        }

        [Setting("")]
        public string Shortcut { get { return _userSettings.GetSetting(x => x.CursorAcceleration.ButtonWarp.Shortcut); }
            set
            {
                // Stored as given, with no validation or conversion.
                _userSettings.SetSetting(x => x.CursorAcceleration.ButtonWarp.Shortcut, value);
                NotifyOfPropertyChange("Shortcut");
            }
        }

        [Setting("False")]
        public bool ShouldPerformMouseClickOnRelease
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.ButtonWarp.ShouldPerformMouseClickOnRelease)); }
            set
            {
                _userSettings.SetSetting(x => x.CursorAcceleration.ButtonWarp.ShouldPerformMouseClickOnRelease, value.ToString());
                NotifyOfPropertyChange("ShouldPerformMouseClickOnRelease"); 
            }
        }    
    }
}
