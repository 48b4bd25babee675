/*
 * Three-way classification of whether someone is a peeker, allowing uncertainty.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
    public enum PeekerRole
    {
        NotPeeker = 0,
        NotSure,
        Peeker
    }
}
