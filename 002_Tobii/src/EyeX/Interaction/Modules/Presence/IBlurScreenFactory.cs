/*
 * Creates new blur screen instances.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public interface IBlurScreenFactory
    {
        IBlurScreen Create();
    }
}
