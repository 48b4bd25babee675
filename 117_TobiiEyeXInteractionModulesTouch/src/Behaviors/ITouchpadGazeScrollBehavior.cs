/*
 * Extends ITouchPadBehavior with an Init method that receives an ITwoFingerBehaviorValidator.
 */
namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public interface ITouchpadGazeScrollBehavior : ITouchPadBehavior
    {
        void Init(ITwoFingerBehaviorValidator behaviorValidator);
    }
}
