/*
 * Describes a movement between two points and tests whether a target lies roughly ahead of it. The
 * test compares the movement's direction angle with the angle from its end point to the target.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
    public sealed class MovementVector
    {
        public static readonly MovementVector Zero = new MovementVector(Vector2.Zero, Vector2.Zero);
        public MovementVector(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        public Vector2 Start { get; }

        public Vector2 End { get; }

        public Vector2 Direction => End - Start;

        public double SquaredLength()
        {
            return Direction.LengthSquared();
        }

        public bool IsPointInTheSameDirection(Vector2 target, double rightDirectionAngle, double epsilonDegrees)
        {
            var movementAngle = Direction.Angle();
            // The tolerance is given in degrees and converted here; for example, 30 degrees
            // becomes about 0.524 radians.
            var epsilonRadians = epsilonDegrees * (System.Math.PI / 180);
            var testAngle = (target - End).Angle();
            // Returns true when the target lies inside the epsilon cone around the movement direction.
            return MatchingMovement(movementAngle, testAngle, epsilonRadians);
        }

        private static bool MatchingMovement(double movementAngle, double testAngle, double rightDirectionAngle)
        {
            var deltaAngle =  System.Math.Abs(movementAngle - testAngle);
            // Takes the shorter way round the circle: angles 0.1 and 6.2 differ by 6.1 directly
            // but by about 0.18 across the wrap.
            deltaAngle = System.Math.Min(deltaAngle, System.Math.Abs(System.Math.PI * 2 - deltaAngle));
            return deltaAngle < rightDirectionAngle;
        }
    }
}
