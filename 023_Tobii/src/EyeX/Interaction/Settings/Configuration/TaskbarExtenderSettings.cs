/*
 * Exposes the taskbar extender options for dwell-opened popups, tile size and touch-drag gestures
 * as bindable properties over the TaskbarExtender section of a shared UserSettings store. The
 * constructor subscribes to SettingsUpdated, so an update reported by the store makes bound views
 * re-read every property. Each setter writes invariant text and then raises a notification for its
 * own property. Booleans read malformed text as false, and decimal values accept either a comma or
 * a period.
 */
using System;
using System.Configuration;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
	public class TaskbarExtenderSettings : PropertyChangedBase
	{
		private readonly UserSettings _userSettings;

		public TaskbarExtenderSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;

			// Refresh tells bound views that every property changed, so they re-read through the
			// getters below.
			_userSettings.SettingsUpdated += (sender, args) => Refresh();
		}

		[Setting("False")]
		public bool Enabled
		{
			get
			{
				bool value;
				// TryParse fails on a null or malformed value, and the && then yields false. A bad
				// stored value therefore reads as disabled instead of throwing.
				return bool.TryParse(_userSettings.GetSetting<bool>(x => x.TaskbarExtender.Enabled), out value) && value;
			}
			set 
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.Enabled, value.ToString());
				// The notification comes after the write, so a view re-reading Enabled gets the
				// newly stored text.
				NotifyOfPropertyChange(() => Enabled);
			}
		}
		
		[Setting("False")]
		public bool OpenPopupsOnDwell
		{
			get
			{
				bool value;
				return bool.TryParse(_userSettings.GetSetting<bool>(x => x.TaskbarExtender.OpenPopupsOnDwell), out value) && value;
			}
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.OpenPopupsOnDwell, value.ToString());
				NotifyOfPropertyChange(() => OpenPopupsOnDwell);
			}
		}

		/// <summary>
		/// Convert.ToInt32 reads a null stored value as 0 rather than throwing; malformed text
		/// still throws FormatException.
		/// </summary>
		[Setting("900")]
		public int OpenPopupsOnDwellTimeMs
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.TaskbarExtender.OpenPopupsOnDwellTimeMs)); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.OpenPopupsOnDwellTimeMs, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => OpenPopupsOnDwellTimeMs);
			}
		}

		[Setting("300")]
		public int DismissPopupDelayTimeMs
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.TaskbarExtender.DismissPopupDelayTimeMs)); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.DismissPopupDelayTimeMs, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => DismissPopupDelayTimeMs);
			}
		}

		[Setting("25")]
		public int DismissPopupMarginMm
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.TaskbarExtender.DismissPopupMarginMm)); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.DismissPopupMarginMm, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => DismissPopupMarginMm);
			}
		}

		[Setting("200")]
		public int TileSizePx
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.TaskbarExtender.TileSizePx)); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.TileSizePx, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => TileSizePx);
			}
		}

		[Setting("False")]
		public bool EnableTouchpad
		{
			get
			{
				bool value;
				return bool.TryParse(_userSettings.GetSetting<bool>(x => x.TaskbarExtender.EnableTouchpad), out value) && value;
			}
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.EnableTouchpad, value.ToString());
				NotifyOfPropertyChange(() => EnableTouchpad);
			}
		}

		[Setting("11.25")]
		public double TouchDragAngleMaxDeviationDegrees
		{
			// Commas are replaced before the invariant parse so that text using a comma as the
			// decimal mark still reads correctly. For example, "11,25" becomes "11.25" and reads
			// as 11.25, while the setter always writes the period form.
			get { return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.TaskbarExtender.TouchDragAngleMaxDeviationDegrees).Replace(",", "."), CultureInfo.InvariantCulture); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.TouchDragAngleMaxDeviationDegrees, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => TouchDragAngleMaxDeviationDegrees);
			}
		}

		[Setting("33")]
		public double TouchDragMaxStartPercent
		{
			get { return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.TaskbarExtender.TouchDragMaxStartPercent).Replace(",", "."), CultureInfo.InvariantCulture); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.TouchDragMaxStartPercent, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => TouchDragMaxStartPercent);
			}
		}

		[Setting("17")]
		public double TouchDragLengthThresholdPercent
		{
			get { return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.TaskbarExtender.TouchDragLengthThresholdPercent).Replace(",", "."), CultureInfo.InvariantCulture); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.TouchDragLengthThresholdPercent, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => TouchDragLengthThresholdPercent);
			}
		}

		[Setting("2")]
		public int TouchDragFingers
		{
			// The integer is parsed with invariant culture, and a null stored value reads as 0.
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.TaskbarExtender.TouchDragFingers), CultureInfo.InvariantCulture); }
			set
			{
				_userSettings.SetSetting(x => x.TaskbarExtender.TouchDragFingers, value.ToString(CultureInfo.InvariantCulture));
				NotifyOfPropertyChange(() => TouchDragFingers);
			}
		}

	}
}
