/*
 * Declares a view-model contract that exposes blur screen settings, and an enum naming the blurred
 * popup's states: none, snooze or wrong person.
 */
using Tobii.JalmeTro.Interaction.Settings.Configuration.Presence;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
    public interface ISnoozePrivacyScreenViewModel
    {
        BlurScreenSettings BlurScreenSettings { get; }
    }
}

namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur.UI
{
    public enum BlurredPopupState
    {
        None,
        Snooze,
        WrongPerson
    }
}
