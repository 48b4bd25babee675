/*
 * Extends ITouchPadBehavior with an Init method taking an ITwoFingerBehaviorValidator, the same
 * signature as the gaze scroll contract.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public interface ITouchpadPinchBehavior : ITouchPadBehavior
    {
        void Init(ITwoFingerBehaviorValidator behaviorValidator);
    }
}
