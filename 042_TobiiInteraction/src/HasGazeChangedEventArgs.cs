/*
 * Event data for a gaze change: which interactor, and whether the eyes are now on it.
 */
namespace Tobii.Interaction
{
    public sealed class HasGazeChangedEventArgs : BehaviorEventArgs
    {
        public HasGazeChangedEventArgs(string interactorId, bool hasGaze)
            : base(interactorId)
        {
            this.HasGaze = hasGaze;
        }
        public bool HasGaze { get; private set; }
    }
}
