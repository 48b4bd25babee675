/*
 * Display power states: Lit, Dimmed, DisplayTurnedOff, SessionLocked, plus None.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
	public enum PowerState
	{
		Lit,
		Dimmed,
		DisplayTurnedOff,
		SessionLocked,
		None
	}
}
