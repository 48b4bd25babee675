using System.Collections.Generic;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    /// <summary>
    /// Movement whose type could not be determined, kept with the screen positions where it started
    /// and ended.
    /// </summary>
    public sealed class UnknownEyeMovement : EyeMovement
    {
        public UnknownEyeMovement(TimeInterval intervalRelativeRecording, DiuPoint startScreenPos, DiuPoint endScreenPos,
                                  IList<GazeVelocity> gazeData) : base(intervalRelativeRecording, gazeData)
        {
            StartScreenPos = startScreenPos;
            EndScreenPos = endScreenPos;
        }

        public DiuPoint StartScreenPos { get; private set; }

        public DiuPoint EndScreenPos { get; private set; }

        /// <summary>
        /// Compares only the start and end positions; the interval and samples held by the base are
        /// not compared here.
        /// </summary>
        public bool Equals(UnknownEyeMovement other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.StartScreenPos, StartScreenPos) && Equals(other.EndScreenPos, EndScreenPos);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Exact type match, so a derived type never equals this one even when the positions
            // match.
            if (obj.GetType() != typeof (UnknownEyeMovement))
            {
                return false;
            }
            return Equals((UnknownEyeMovement) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the base hash with both positions using the usual 397 multiplier;
                // unchecked lets the products wrap instead of throwing.
                int result = base.GetHashCode();
                result = (result*397) ^ StartScreenPos.GetHashCode();
                return (result*397) ^ EndScreenPos.GetHashCode();
            }
        }

        public override string ToString()
        {
            return "UnknownEyeMovement {0} {1}->{2}".FormatInvariantCulture(base.ToString(), StartScreenPos, EndScreenPos);
        }

        /// <summary>
        /// Reported as NotFound and placed at the start position, not the end position.
        /// </summary>
        public override FilteredGazeDataItem ToFilteredGazeDataItem()
        {
            return new FilteredGazeDataItem(Interval, EyeMovementType.NotFound, StartScreenPos);
        }
    }
}
