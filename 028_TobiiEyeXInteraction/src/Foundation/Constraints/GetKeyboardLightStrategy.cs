/*
 * Reports whether the keyboard light may be used, judged only from the emulation settings. It
 * raises KeyboardLightAvailabilityChanged whenever the emulated KeyboardLightState setting
 * changes.
 */
using System;
using System.Linq.Expressions;
using Tobii.EyeX.Interaction.Foundation.Settings;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
	public class GetKeyboardLightStrategy : ICanUseKeyboardLight
    {
        private readonly IExtendedSettings _settings;

        public GetKeyboardLightStrategy(IExtendedSettings settings)
        {
            _settings = settings;
            _settings.RegisterForChangeOf((Expression<Func<IExtendedSettings, KeyboardLightConfig?>>)
                (x => x.Emulation.Environment.KeyboardLightState), NotifyKeyboardLightAvailabilityChanged);
        }

        public event EventHandler KeyboardLightAvailabilityChanged;

        /// <summary>
        /// True only when the emulated state is set and equals Supported; an unset value or any
        /// other value gives false.
        /// </summary>
        public bool Check()
        {
            return _settings.Emulation.Environment.KeyboardLightState.HasValue &&
                   _settings.Emulation.Environment.KeyboardLightState.Value == KeyboardLightConfig.Supported;
        }

        /// <summary>
        /// Registered as the setting-change callback; it takes no arguments and forwards the
        /// notification to subscribers.
        /// </summary>
        private void NotifyKeyboardLightAvailabilityChanged()
        {
            KeyboardLightAvailabilityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
