/*
 * Exposes an input acquisition profile and lets callers acquire or unacquire the key of a given
 * key trigger.
 */
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;

namespace Tobii.EyeX.Interaction.Core.Input
{
    public interface IInputAcquisitionProfileWrapper
    {
        IInputAcquisitionProfile InputAcquisitionProfile { get; }
        void AcquireKeyFrom(KeyInputTriggerBase trigger);
        void UnacquireKeyFrom(KeyInputTriggerBase trigger);
    }
}
