/*
 * Answers whether the emulated keyboard-light setting currently equals KeyboardLightConfig.Value,
 * and re-broadcasts changes to that setting as KeyboardLightAvailabilityChanged so constraints can
 * check again.
 */
using System;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    /// <summary>
    ///     Check if keyboard light is enabled in the settings
    /// </summary>
    public class GetKeyboardLightStrategy : ICanUseKeyboardLight
    {
        private readonly IExtendedSettings _settings;

        public GetKeyboardLightStrategy(IExtendedSettings settings)
        {
            _settings = settings;
            // The handler only signals; listeners call Check to read the new state.
            settings.RegisterForChangeOf(x => x.Emulation.Environment.KeyboardLightState, NotifyKeyboardLightAvailabilityChanged);
        }

        public event EventHandler KeyboardLightAvailabilityChanged;

        public bool Check()
        {
            var keyboardLightingEnabled = _settings.Emulation.Environment.KeyboardLightState;
            // A null setting counts as unavailable; otherwise the stored value must equal
            // KeyboardLightConfig.Value exactly.
            return keyboardLightingEnabled.HasValue && keyboardLightingEnabled.Value == KeyboardLightConfig.Value;
        }

        private void NotifyKeyboardLightAvailabilityChanged()
        {
            KeyboardLightAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
