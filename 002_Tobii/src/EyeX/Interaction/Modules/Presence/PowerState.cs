/*
 * Display and session power levels with implicit values, so Lit is 0 and the default, while None
 * is 4.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{

    public enum PowerState
    {
        Lit,
        Dimmed,
        DisplayTurnedOff,
        SessionLocked,
        None,
    }
}
