/*
 * A read-only suspended flag, extended by ISuspendable with Suspend and Resume.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public interface IKnowIfSuspended
    {
        bool IsSuspended { get; }
    }
}
