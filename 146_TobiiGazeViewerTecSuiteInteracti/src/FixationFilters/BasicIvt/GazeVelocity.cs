/*
 * Pairs a gaze sample's timestamp, validity and coordinates with an optional angular velocity. The
 * one-argument constructor copies the sample with HasVelocity false and Velocity 0, marking a
 * sample whose speed is unknown. The two-argument constructor sets the velocity and the flag.
 * Equality compares both coordinates, validity, timestamp and both velocity fields.
 */
using System;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public class GazeVelocity : CoordinateData
    {
        public GazeVelocity(GazeData gazeData)
            : base(gazeData.Timestamp, gazeData.IsValid, gazeData.DisplayAreaCoordinate, gazeData.NormalizedDisplayCoordinate)
        {
        }

        /// <summary>
        /// Chains to the copying constructor first, so the sample fields are set before the
        /// velocity.
        /// </summary>
        public GazeVelocity(GazeData gazeData, float velocity) : this(gazeData)
        {
            Velocity = velocity;
            HasVelocity = true;
        }

        public bool HasVelocity { get; private set; }

        public float Velocity { get; private set; }

        public bool Equals(GazeVelocity other)
        {
            if ((object)other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // float.Equals treats two NaN velocities as equal, unlike the == operator.
            return other.DisplayAreaCoordinate.Equals(DisplayAreaCoordinate) &&
                   other.NormalizedDisplayCoordinate.Equals(NormalizedDisplayCoordinate) &&
                   other.IsValid.Equals(IsValid) && other.Timestamp.Equals(Timestamp) &&
                   other.HasVelocity.Equals(HasVelocity) && other.Velocity.Equals(Velocity);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps equality symmetric with subclasses.
            if (obj.GetType() != typeof (GazeVelocity)) return false;
            return Equals((GazeVelocity) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Extends the base hash with both velocity fields, so two items that differ only
                // in velocity get different hashes.
                int result = base.GetHashCode();
                result = (result*397) ^ HasVelocity.GetHashCode();
                return (result*397) ^ Velocity.GetHashCode();
            }
        }

        public override string ToString()
        {
            // The invariant culture keeps the velocity text the same in every locale.
            return "HasVelocity={0}, Velocity={1}, GazeData:{2}".FormatInvariantCulture(
                HasVelocity, Velocity, base.ToString());
        }
    }
}
