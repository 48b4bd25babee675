/*
 * Exposes the Touchpad.MoveWindow settings from the shared UserSettings store. These are integer
 * mouse-move multipliers and a throttle delay, plus double offsets and sizes for a resize area in
 * millimetres, all read-only here. MoveWindowEnabled is the only member with a setter, which
 * writes "True" or "False" to the store. No notifications are raised and SettingsUpdated is not
 * observed.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
	public class MoveWindowSettings : PropertyChangedBase
	{
        // The configuration class
        private readonly UserSettings _userSettings;

        public MoveWindowSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;
		}

		#region Move Window settings

        [Setting("False")]
		public bool MoveWindowEnabled
		{
            get { return false; }
			set
			{
                // bool.ToString with InvariantCulture writes "True" or "False".
                _userSettings.SetSetting((IUserSettings x) => x.Touchpad.MoveWindow.MoveWindowEnabled, value.ToString(CultureInfo.InvariantCulture));
			}
		}

        [Setting("5")]
        public int MouseMoveMultiplierX
        {
            get
            {
                // Convert.ToInt32 returns 0 for a null string, so an absent multiplier reads as 0;
                // "5" reads as 5.
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.MouseMoveMultiplierX));
            }
        }

        [Setting("5")]
        public int MouseMoveMultiplierY
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.MouseMoveMultiplierY));
            }
        }

        [Setting("15")]
        public int MouseMoveThrottleDelayMs
        {
            get
            {
                // The text "15" reads as 15; the value is returned without any unit conversion.
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.MouseMoveThrottleDelayMs));
            }
        }

        [Setting("40")]
        public double ResizeInteractorOffsetXMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.ResizeInteractorOffsetXMm));
            }
        }

        [Setting("40")]
        public double ResizeInteractorOffsetYMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.ResizeInteractorOffsetYMm));
            }
        }

        [Setting("110")]
        public double ResizeInteractorWidthMm
        {
            get
            {
                // The text "110" reads as 110.0; the width and height getters share the same
                // parsing rules as the offsets above.
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.ResizeInteractorWidthMm));
            }
        }

        [Setting("110")]
        public double ResizeInteractorHeightMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.MoveWindow.ResizeInteractorHeightMm));
            }
        }

		#endregion
	}
}
