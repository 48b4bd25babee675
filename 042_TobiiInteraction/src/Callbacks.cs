/*
 * Delegate signatures for interactor notifications: each gets the interactor's id, plus either
 * focus flags, step offsets with a duration, or pan velocities.
 */
namespace Tobii.Interaction
{
    public delegate void ActivationFocusChangedCallback(string interactorId, bool hasTentativeActivationFocus, bool hasActivationFocus);
    public delegate void BehaviorCallback(string interactorId);
    public delegate void StepCallback(string interactorId, double stepX, double stepY, double duration);
    public delegate void PanCallback(string interactorId, double velocityX, double velocityY);
}
