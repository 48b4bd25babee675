/*
 * Reads the eye-corners settings from the shared UserSettings store: one switch that can also be
 * written, and seven off-screen box sizes, offsets and a dwell time returned as doubles. Unlike
 * most of the other settings classes, it does not derive from PropertyChangedBase and raises no
 * change notifications. Callers see current values only by reading the properties again.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
	public class EyeCornersSettings
	{
        // The configuration class
        private readonly UserSettings _userSettings;

        public EyeCornersSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;
		}

        #region Eye Corners Settings

        [Setting("False")]
        public bool EyeCornersEnabled
        {
            get
            {
                // A null stored string reads as false; any text other than "True" or "False"
                // throws FormatException.
                return Convert.ToBoolean(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.EyeCornersEnabled));
            }
            set
            {
                _userSettings.SetSetting((IUserSettings x) => x.EyeCorners.EyeCornersEnabled, value.ToString(CultureInfo.InvariantCulture));
            }
        }

        [Setting("40")]
        public double OffScreenHorizontalBoxWidthMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.OffScreenHorizontalBoxWidthMm));
            }
        }

        [Setting("55")]
        public double OffScreenHorizontalBoxHeightMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.OffScreenHorizontalBoxHeightMm));
            }
        }

        [Setting("60")]
        public double OffScreenVerticalBoxWidthMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.OffScreenVerticalBoxWidthMm));
            }
        }

        [Setting("40")]
        public double OffScreenVerticalBoxHeightMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.OffScreenVerticalBoxHeightMm));
            }
        }

        [Setting("100")]
        public double S_OffScreenDwellTimeMs
        {
            get
            {
                // The text "100" reads as 100.0. The value is returned as a double in whatever
                // unit the store holds, with no conversion.
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.S_OffScreenDwellTimeMs));
            }
        }

        [Setting("10")]
        public double OffScreenHorizontalBoxOffsetMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.OffScreenHorizontalBoxOffsetMm));
            }
        }

        [Setting("15")]
        public double OffScreenVerticalBoxOffsetMm
        {
            get
            {
                return Convert.ToDouble(_userSettings.GetSetting((IUserSettings x) => x.EyeCorners.OffScreenVerticalBoxOffsetMm));
            }
        }

        #endregion
	}
}
