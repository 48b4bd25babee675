/*
 * Event data for one step: the interactor id, the step's X and Y amounts and its duration, all
 * copied from the model event.
 */
namespace Tobii.Interaction
{
    public class StepEventArgs : BehaviorEventArgs
    {
        public StepEventArgs(string interactorId, double x, double y, double duration) : base(interactorId)
        {
            this.X = x;
            this.Y = y;
            this.Duration = duration;
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Duration { get; private set; }
    }
}
