/*
 * Three-way peeker classification, with NotSure between NotPeeker and Peeker.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
	public enum PeekerRole
	{
		NotPeeker,
		NotSure,
		Peeker
	}
}
