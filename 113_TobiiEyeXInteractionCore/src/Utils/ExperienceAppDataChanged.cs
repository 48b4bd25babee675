/*
 * Delegate type that takes an IExperienceAppData source and an untyped data object.
 */
namespace Tobii.EyeX.Interaction.Core.Utils {
    public delegate void ExperienceAppDataChanged(IExperienceAppData source, object data);
}
