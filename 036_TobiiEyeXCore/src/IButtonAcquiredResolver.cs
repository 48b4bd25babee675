using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.EyeX.Core
{
    /// <summary>
    /// The object that will get called by a component implementing the EngineInputAquisition interface (e.g the
    /// BpeInputAquisitionProfileWrapper), when a given keydata is about probably will get acquired by the
    /// component.
    /// In the BpeInputAquisitionProfileWrapper this resolver is implemented by the IInteractiveEngine, which will ask the
    /// client to approve.
    /// </summary>
    public interface IButtonAcquiredResolver
    {
        /// <summary>
        /// Returns true when the key should be acquired; the second argument says whether the input
        /// handler already claims it.
        /// </summary>
        bool AcquireButton(KeyData keyData, bool aqcuiredByInputHandler);
    }
}
