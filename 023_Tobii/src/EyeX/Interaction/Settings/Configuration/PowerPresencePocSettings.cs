/*
 * Wraps the dim, lock, Windows Hello and sleep timing options under PowerPresencePocSettings in a
 * shared UserSettings store as typed properties. Getters convert the stored text with Convert.
 * Setters write the value back as text, using invariant culture for integers. No range check is
 * applied, so a zero or negative timeout is stored and returned as given.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Linq.Expressions;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
	public class PowerPresencePocSettings : PropertyChangedBase
	{
		/// <summary>
		/// Shared store passed in by the caller; every property goes straight through it, so
		/// nothing is cached in this object.
		/// </summary>
		private readonly UserSettings _userSettings;

		public PowerPresencePocSettings(UserSettings userSettings)
		{
			_userSettings = userSettings;
		}

		/// <summary>
		/// bool.ToString yields "True" or "False", which is the same text Convert.ToBoolean reads
		/// back, so culture plays no part here. Any other stored text throws FormatException.
		/// </summary>
		[Setting("True")]
		public bool DimScreenEnabled
		{
			get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.PowerPresencePocSettings.DimScreenEnabled)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.DimScreenEnabled, value.ToString()); }
		}

		[Setting("True")]
		public bool LockScreenEnabled
		{
			get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.PowerPresencePocSettings.LockScreenEnabled)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.LockScreenEnabled, value.ToString()); }
		}

		[Setting("5")]
		public int DimScreenTimeoutS
		{
			// Convert.ToInt32 on a string uses the current culture and returns 0 for a null value
			// instead of throwing. A stored "5" reads as 5, and non-numeric text throws
			// FormatException.
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.DimScreenTimeoutS)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.DimScreenTimeoutS, value.ToString(CultureInfo.InvariantCulture)); }
		}

		[Setting("15")]
		public int LockScreenTimeoutS
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.LockScreenTimeoutS)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.LockScreenTimeoutS, value.ToString(CultureInfo.InvariantCulture)); }
		}

		[Setting("1")]
		public int WindowsHelloTimeoutS
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.WindowsHelloTimeoutS)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.WindowsHelloTimeoutS, value.ToString(CultureInfo.InvariantCulture)); }
		}

		[Setting("20")]
		public int WindowsSleepUnlockedTimeoutS
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.WindowsSleepUnlockedTimeoutS)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.WindowsSleepUnlockedTimeoutS, value.ToString(CultureInfo.InvariantCulture)); }
		}

		[Setting("40")]
		public int WindowsSleepLockedTimeoutS
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.WindowsSleepLockedTimeoutS)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.WindowsSleepLockedTimeoutS, value.ToString(CultureInfo.InvariantCulture)); }
		}

		[Setting("5000")]
		public int DimScreenFadeInTimeMs
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.DimScreenFadeInTimeMs)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.DimScreenFadeInTimeMs, value.ToString(CultureInfo.InvariantCulture)); }
		}

		[Setting("200")]
		public int DimScreenFadeOutTimeMs
		{
			get { return Convert.ToInt32(_userSettings.GetSetting<int>(x => x.PowerPresencePocSettings.DimScreenFadeOutTimeMs)); }
			set { _userSettings.SetSetting(x => x.PowerPresencePocSettings.DimScreenFadeOutTimeMs, value.ToString(CultureInfo.InvariantCulture)); }
		}

	}
}
