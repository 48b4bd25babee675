/*
 * Two dimming modes: RealDim and SimulatedScreenpadDim.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
	public enum DimType
	{
		RealDim,
		SimulatedScreenpadDim
	}
}
