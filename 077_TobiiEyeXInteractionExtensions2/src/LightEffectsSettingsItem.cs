/*
 * Builds the keyboard lighting entries of the settings screen: a toggle that switches keyboard
 * light effects on or off, with a nested checkbox that picks the lighting strategy. Each entry is
 * given getter and setter delegates that read and write the user settings directly and record a
 * statistics event on every change. Each entry also gets two more delegates, built from the
 * availability controller and user settings, that are handed to the factory rather than evaluated
 * here, so they reflect current settings whenever they are called.
 */
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Moonshot;
using Tobii.EyeX.Interaction.Settings.UI.ExtensionContracts;
using Tobii.EyeX.Interaction.Settings.UI.ViewModels.SettingsItem;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Extensions2
{
	public class LightEffectsSettingsItem : ILightEffectsSettingsItem
	{
		private readonly ISettingItemFactory _settingItemFactory;
		private readonly IUserSettings _userSettings;
		private readonly IAvailabilityController _availabilityController;
		private readonly IStatisticsRecorder _statisticRecorder;

		public LightEffectsSettingsItem(IUserSettings userSettings, ISettingItemFactory settingItemFactory, IAvailabilityController availabilityController, IStatisticsRecorder statisticRecorder)
		{
			_userSettings = userSettings;
			_settingItemFactory = settingItemFactory;
			_statisticRecorder = statisticRecorder;
			_availabilityController = availabilityController;
		}

		public ISettingItemParentDetailed GetLightEffectsSettingsItems()
		{
			// The last delegate of both entries is true only when the KeyboardSettings constraint
			// level lacks the Explicit flag and presence is enabled. For example, with Explicit
			// set it returns false even if presence is on.
			var lightEffectsSettingsItem = _settingItemFactory.CreateToggleSettingViewModel(
					LanguageResources.PowerKeyboardLigth_SecondaryHeading_Title,
					LanguageResources.PowerKeyboardLight_Body_Description,
					() => _userSettings.Moonshot.Keyboard.Enabled,
					value =>
					{
						_userSettings.Moonshot.Keyboard.Enabled = value;
						_statisticRecorder.Record("settings.keyboardlightcontrol.keyboard.enabled", value);
					},
					_availabilityController.CreateIsVisibleFunc<KeyboardSettings>(),
					() => !_availabilityController.ConstraintLevelFor<KeyboardSettings>().Value.HasFlag(ConstraintLevel.Explicit) && _userSettings.Presence.Enabled);

			// Its fourth delegate adds the Enabled flag to the keyboard visibility check, so it is
			// false whenever light effects are switched off.
			var targetkeyboardCheckBox = _settingItemFactory.CreateCheckboxSettingViewModel(
					LanguageResources.PowerKeyBoard_MultipleChoice_KeyboardZone,
					() => (KeyboardStrategyType)_userSettings.Moonshot.Keyboard.Strategy == KeyboardStrategyType.PlayfieldZones,
					(i) =>
					{
						// Checked maps to PlayfieldZones and unchecked to GridReact, while the
						// getter treats any stored strategy other than PlayfieldZones as
						// unchecked.
						_userSettings.Moonshot.Keyboard.Strategy = (int)(i == true ? KeyboardStrategyType.PlayfieldZones : KeyboardStrategyType.GridReact);
						_statisticRecorder.Record("settings.keyboardlightcontrol.keyboard.strategy", i);
					},
					() => _availabilityController.CreateIsVisibleFunc<KeyboardSettings>().Invoke() && _userSettings.Moonshot.Keyboard.Enabled,
					() => !_availabilityController.ConstraintLevelFor<KeyboardSettings>().Value.HasFlag(ConstraintLevel.Explicit) && _userSettings.Presence.Enabled);

			// Nesting the checkbox under the toggle means callers receive both entries through the
			// single returned parent item.
			lightEffectsSettingsItem.Children.Add(targetkeyboardCheckBox);

			return lightEffectsSettingsItem;
		}
	}
}
