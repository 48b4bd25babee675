/*
 * Exposes the release maturity level held in user settings and turns changes of that setting into
 * an event. The constructor registers for change notifications, and the property reads the
 * settings object on each access instead of keeping its own copy.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Settings
{
    public class ReleaseMaturityProvider : IReleaseMaturityProvider
    {
        private readonly IUserSettings _userSettings;

        public ReleaseMaturityProvider(IUserSettings userSettings)
        {
            _userSettings = userSettings;
            _userSettings.RegisterForChangeOf(x => x.ReleaseMaturityLevel, ReleaseMaturitySettingsChanged);
        }

        public event EventHandler CurrentReleaseMaturityChanged;

        public ReleaseMaturity CurrentReleaseMaturity
        {
            get { return _userSettings.ReleaseMaturityLevel; }
        }

        private void ReleaseMaturitySettingsChanged()
        {
            // The sender is this provider, and nothing is raised when no handler is attached.
            CurrentReleaseMaturityChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
