/*
 * Input acquisition profile that also accepts a resolver for button acquisition.
 */
using Tobii.Tech.NETCommon.Input;

namespace Tobii.EyeX.Core
{
    public interface IEngineInputAcquisition : IInputAcquisitionProfile
    {
        void RegisterButtonAcquiredResolver(IButtonAcquiredResolver buttonAcquiredResolver);
    }
}
