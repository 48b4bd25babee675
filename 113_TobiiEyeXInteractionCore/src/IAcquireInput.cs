/*
 * A runnable component that also supplies its input acquisition profile.
 */
using Tobii.Tech.NETCommon.Input;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IAcquireInput : IRunnable, IKnowIfRunning
    {
        IInputAcquisitionProfile GetAcquisitionProfile();
    }
}
