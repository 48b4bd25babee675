/*
 * Three-level verdict, valued 0 to 2, on whether a face is a peeker.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
    public enum PeekerRole
    {
        NotPeeker = 0,
        NotSure = 1,
        Peeker = 2
    }
}
