/*
 * Holds the result types produced by BasicIvtClassifier: an abstract EyeMovement with the run's
 * time interval and samples, and three subclasses for fixations, saccades and runs with no eyes
 * found. Each subclass can turn itself into a FilteredGazeDataItem carrying its interval, a
 * movement kind and one display-area point. Equality and hash codes build on the base's interval
 * and sample list, and subclasses add their own positions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tobii.GazeViewer.Common;
using Tobii.GazeViewer.Common.DisplayAreaHandling;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.BasicIvt
{
    public abstract class EyeMovement
    {
        /// <summary>
        /// Interval of the movement, with boundaries chosen by the classifier at midpoints between
        /// neighbouring runs.
        /// </summary>
        private readonly TimeInterval _intervalRelativeRecording;

        public abstract FilteredGazeDataItem ToFilteredGazeDataItem();

        protected EyeMovement(TimeInterval intervalRelativeRecording, IList<GazeVelocity> gazeData)
        {
            _intervalRelativeRecording = intervalRelativeRecording;
            // The list is stored as given, not copied; the classifier creates a new list for each
            // run before handing it over.
            GazeData = gazeData;
        }

        public IList<GazeVelocity> GazeData { get; private set; }
        public TimeInterval Interval => _intervalRelativeRecording;

        public bool Equals(EyeMovement other)
        {
            if (other == null)
            {
                return false;
            }

            // GazeData is compared with its own Equals, which for List<T> and arrays is reference
            // identity, so two movements match only when they share the same sample list instance
            // and have equal intervals.
            return ReferenceEquals(this, other) || (other.Interval.Equals(Interval) && other.GazeData.Equals(GazeData));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiplication wrap around on overflow instead of throwing
                // when overflow checking is turned on.
                return (Interval.GetHashCode() * 397) ^ GazeData.GetHashCode();
            }
        }

        public override string ToString()
        {
            // Count() here is the LINQ extension, which for a list returns its element count.
            return "{0} [{1} gazepoint(s)]".FormatInvariantCulture(Interval, GazeData.Count());
        }
    }

    public sealed class BasicIvtFixation : EyeMovement
    {
        public BasicIvtFixation(TimeInterval intervalRelativeRecording, GazeVelocity gazeVelocity,
            IList<GazeVelocity> gazeData) : base(intervalRelativeRecording, gazeData)
        {
            // The fixation's position is that of the single sample passed in, not an average of
            // GazeData.
            DisplayAreaCoordinate = gazeVelocity.DisplayAreaCoordinate;
            NormalizedGazePoint = gazeVelocity.NormalizedDisplayCoordinate;
            // Set to true by this constructor, so the position is included in equality, hashing
            // and ToString.
            HasScreenPos = true;
        }

        public DiuPoint DisplayAreaCoordinate { get; private set; }

        public Point NormalizedGazePoint { get; private set; }

        public bool HasScreenPos { get; private set; }

        public bool Equals(BasicIvtFixation other)
        {
            if (other == null)
            {
                return false;
            }

            return ReferenceEquals(this, other) ||
                   (base.Equals(other) && HasScreenPos == other.HasScreenPos && Equals(other.DisplayAreaCoordinate, DisplayAreaCoordinate));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // Any object that is not a BasicIvtFixation becomes null through the cast and compares
            // unequal.
            return ReferenceEquals(this, obj) || Equals(obj as BasicIvtFixation);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (base.GetHashCode() * 397) ^ (HasScreenPos ? DisplayAreaCoordinate.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return "BasicIvtFixation {0} {1}".FormatInvariantCulture(
                base.ToString(), HasScreenPos ? DisplayAreaCoordinate.ToString() : "No Position");
        }

        public override FilteredGazeDataItem ToFilteredGazeDataItem()
        {
            // This EyeMovementType is the type taken by FilteredGazeDataItem, not the classifier's
            // private nested enum, which is not visible here.
            return new FilteredGazeDataItem(Interval, EyeMovementType.Fixation, DisplayAreaCoordinate);
        }
    }

    public sealed class Saccade : EyeMovement
    {
        public Saccade(TimeInterval intervalRelativeRecording, DiuPoint startScreenPos, DiuPoint endScreenPos,
            IList<GazeVelocity> gazeData) : base(intervalRelativeRecording, gazeData)
        {
            StartScreenPos = startScreenPos;
            EndScreenPos = endScreenPos;
        }

        public DiuPoint StartScreenPos { get; private set; }

        public DiuPoint EndScreenPos { get; private set; }

        public override string ToString()
        {
            return "Saccade {0} {1}->{2}".FormatInvariantCulture(base.ToString(), StartScreenPos, EndScreenPos);
        }

        public override FilteredGazeDataItem ToFilteredGazeDataItem()
        {
            // Only the start position is carried over; the end position is dropped in this
            // conversion.
            return new FilteredGazeDataItem(Interval, EyeMovementType.Saccade, StartScreenPos);
        }

        public bool Equals(Saccade other)
        {
            if (other == null)
            {
                return false;
            }

            return ReferenceEquals(this, other) ||
                   (base.Equals(other) && Equals(other.StartScreenPos, StartScreenPos) &&
                    Equals(other.EndScreenPos, EndScreenPos));
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return ReferenceEquals(this, obj) || Equals(obj as Saccade);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = base.GetHashCode();
                result = (result * 397) ^ StartScreenPos.GetHashCode();
                // Mixes the base hash with both positions in turn, so swapping start and end
                // usually gives a different hash.
                result = (result * 397) ^ EndScreenPos.GetHashCode();
                return result;
            }
        }
    }

    public sealed class EyesNotFound : EyeMovement
    {
        /// <summary>
        /// Holds no samples: GazeData is a fresh empty array, and Count records how many samples
        /// the run spanned.
        /// </summary>
        public EyesNotFound(TimeInterval intervalRelativeRecording, int count)
            : base(intervalRelativeRecording, new GazeVelocity[0])
        {
            Count = count;
        }

        /// <summary>
        /// Count is left out of equality and hashing.
        /// </summary>
        public int Count { get; private set; }

        public bool Equals(EyeMovement other)
        {
            return base.Equals(other);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return ReferenceEquals(this, obj) || Equals(obj as EyesNotFound);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "EyesNotFound {0}".FormatInvariantCulture(base.ToString());
        }

        public override FilteredGazeDataItem ToFilteredGazeDataItem()
        {
            // No gaze position exists for this movement, so the origin is passed as the point.
            return new FilteredGazeDataItem(Interval, EyeMovementType.NotFound, new DiuPoint(0, 0));
        }
    }
}
