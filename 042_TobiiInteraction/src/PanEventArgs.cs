/*
 * Event data for one pan event: the interactor id plus the horizontal and vertical pan velocities,
 * passed through unchanged.
 */
namespace Tobii.Interaction
{
    public class PanEventArgs : BehaviorEventArgs
    {
        public PanEventArgs(string interactorId, double velocityX, double velocityY) : base(interactorId)
        {
            this.VelocityX = velocityX;
            this.VelocityY = velocityY;
        }

        public double VelocityX { get; private set; }

        public double VelocityY { get; private set; }
    }
}
