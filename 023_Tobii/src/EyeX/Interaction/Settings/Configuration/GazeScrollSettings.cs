/*
 * Exposes the gaze-scroll settings stored under Touchpad.GazeScroll as writable typed properties.
 * These are an on/off switch, an integer velocity multiplier, and two doubles, Inertia and
 * ClutchingThresholdMs. Every read and write goes through the shared UserSettings store, and the
 * setters raise no notification of their own. Instead, the constructor's SettingsUpdated
 * subscription calls Refresh, so bound views re-read all four properties after any store update.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class GazeScrollSettings : PropertyChangedBase
	{
        // The configuration class
        private readonly UserSettings _userSettings;

        public GazeScrollSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;

            // The handler keeps this instance referenced from the store because it is never
            // removed.
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
		}

		#region Gaze Scroll settings

        [Setting("True")]
		public bool GazeScrollEnabled
		{
			get
			{
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.GazeScroll.GazeScrollEnabled));
			}
			set
			{
                _userSettings.SetSetting((IUserSettings x) => x.Touchpad.GazeScroll.GazeScrollEnabled, value.ToString(CultureInfo.InvariantCulture));
			}
		}

        [Setting("7")]
        public int VelocityMultiplier
		{
			get
			{
                // Convert.ToInt32 returns 0 for a null string; the setter below writes invariant
                // digits, so 7 is stored as "7".
                return Convert.ToInt32(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.GazeScroll.VelocityMultiplier));
			}
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Touchpad.GazeScroll.VelocityMultiplier, value.ToString(CultureInfo.InvariantCulture));
            }
		}

        [Setting("0.61")]
        public double Inertia
        {
            get
            {
                // Both parse and format use InvariantCulture, so "0.61" round-trips as 0.61 even
                // where the current culture uses a decimal comma.
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.GazeScroll.Inertia), CultureInfo.InvariantCulture);
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Touchpad.GazeScroll.Inertia, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("250")]
        public double ClutchingThresholdMs
        {
            get
            {
                // Same invariant round trip as Inertia; "250" reads as 250.0.
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.Touchpad.GazeScroll.ClutchingThresholdMs), CultureInfo.InvariantCulture);
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.Touchpad.GazeScroll.ClutchingThresholdMs, value.ToString(CultureInfo.InvariantCulture));
            }
        }

		#endregion
	}
}
