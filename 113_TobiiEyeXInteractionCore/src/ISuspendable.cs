/*
 * Adds Suspend and Resume calls to the read-only suspended flag.
 */
namespace Tobii.EyeX.Interaction.Core
{
    public interface ISuspendable : IKnowIfSuspended
    {
        void Suspend();
        void Resume();
    }
}
