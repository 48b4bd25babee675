/*
 * Works out once per screen layout which screen index each of the nine head directions points to,
 * relative to a reference screen. The constructor collects, for each side, the screens lying
 * wholly beyond that edge, nearest first. It picks one of them with Map and the axis alignment
 * tests. Corner directions are then derived from their two side results, and sides with no screen
 * fall back to the reference. Afterwards Map(HeadDirection) is only a lookup and can return a
 * screen index, NoScreen or Tie.
 */
using System;
using System.Linq;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public sealed class DisplayAttentionMapper : IDisplayAttentionMapper
    {
        /// <summary>
        /// Sentinel results: NoScreen means nothing lies in that direction, Tie means candidates
        /// exist but none was chosen. Both are negative, so they cannot clash with array indices.
        /// </summary>
        internal const int NoScreen = -1;
        internal const int Tie = -2;

        private readonly BoundingRect[] _bounds;
        private readonly int _referenceIndex;
        private readonly int _topLeft;
        private readonly int _top;
        private readonly int _topRight;
        private readonly int _left;
        private readonly int _right;
        private readonly int _bottomLeft;
        private readonly int _bottom;
        private readonly int _bottomRight;

        public DisplayAttentionMapper(ScreenInformation[] screens, int trackedScreenIndex)
            : this(ToBoundingRects(screens), trackedScreenIndex)
        {
        }

        private static BoundingRect[] ToBoundingRects(ScreenInformation[] screens)
        {
            var length = screens.Length;
            var retVal = new BoundingRect[length];
            for (var i = 0; i < length; i++)
            {
                retVal[i] = new BoundingRect(screens[i].DeviceBounds.Left, screens[i].DeviceBounds.Top,
                    screens[i].DeviceBounds.Right, screens[i].DeviceBounds.Bottom);
            }

            return retVal;
        }

        /// <summary>
        /// referenceIndex must index into bounds unless bounds is empty. With an empty array no
        /// candidate lambda runs, every side stays NoScreen, and every direction ends up as
        /// referenceIndex.
        /// </summary>
        public DisplayAttentionMapper(BoundingRect[] bounds, int referenceIndex)
        {
            _bounds = bounds;
            _referenceIndex = referenceIndex;
            var leftNeighbors = LeftCandidates();
            var topNeighbors = TopCandidates();
            var rightNeighbors = RightCandidates();
            var bottomNeighbors = BottomCandidates();
            _left = Map(leftNeighbors, FindVerticalMatch);
            _right = Map(rightNeighbors, FindVerticalMatch);
            _top = Map(topNeighbors, FindHorizontalMatch);
            _bottom = Map(bottomNeighbors, FindHorizontalMatch);
            // Corners must be computed before the side fallback below. MapCorner relies on seeing
            // NoScreen or Tie, and a side already replaced by the reference index would count as a
            // real neighbour and turn the corner into Tie.
            _topLeft = MapCorner(_left, _top, _referenceIndex);
            _topRight = MapCorner(_top, _right, _referenceIndex);
            _bottomLeft = MapCorner(_left, _bottom, _referenceIndex);
            _bottomRight = MapCorner(_right, _bottom, _referenceIndex);

            // Only NoScreen falls back to the reference screen; a Tie on a side is kept, so Map
            // still reports it.
            if (_top == -1) _top = _referenceIndex;
            if (_left == -1) _left = _referenceIndex;
            if (_right == -1) _right = _referenceIndex;
            if (_bottom == -1) _bottom = _referenceIndex;
        }

        /// <summary>
        /// Invalid and any unknown value give -1, the same value as NoScreen.
        /// </summary>
        public int Map(HeadDirection direction)
        {
            switch (direction)
            {
                case HeadDirection.TopLeft: return _topLeft;
                case HeadDirection.Top: return _top;
                case HeadDirection.TopRight: return _topRight;
                case HeadDirection.Left: return _left;
                case HeadDirection.Center: return _referenceIndex;
                case HeadDirection.Right: return _right;
                case HeadDirection.BottomLeft: return _bottomLeft;
                case HeadDirection.Bottom: return _bottom;
                case HeadDirection.BottomRight: return _bottomRight;
                case HeadDirection.Invalid: return -1;
                default: return -1;
            }
        }

        /// <summary>
        /// If exactly one adjacent side has a real screen, the corner uses that screen; if neither
        /// does, it uses the reference screen; if both do, it is Tie. Example: left = 2 and top =
        /// NoScreen gives 2, while left = 2 and top = 3 gives Tie.
        /// </summary>
        private static int MapCorner(int firstNeighbor, int secondNeighbor, int referenceIndex)
        {
            switch (firstNeighbor)
            {
                case Tie:
                case NoScreen:
                    return secondNeighbor == Tie || secondNeighbor == NoScreen ? referenceIndex : secondNeighbor;
            }

            switch (secondNeighbor)
            {
                case Tie:
                case NoScreen:
                    return firstNeighbor;
                default:
                    return Tie;
            }
        }

        /// <summary>
        /// Candidates arrive sorted nearest first. A single candidate is accepted without any
        /// alignment check, and only two or more go through the tie function.
        /// </summary>
        private static int Map(int[] candidates, Func<int[], int> tie)
        {
            switch (candidates.Length)
            {
                case 0: return NoScreen;
                case 1: return candidates[0];
                default: return tie(candidates);
            }
        }

        /// <summary>
        /// Used for screens above or below: returns the nearest candidate whose centre lies within
        /// a third of the reference width horizontally, else Tie. Example: a reference 1920 wide
        /// centred at X 960 allows up to 640, so a candidate centred at 1500 (distance 540) matches
        /// and one at 1700 (distance 740) does not.
        /// </summary>
        private int FindHorizontalMatch(int[] candidates)
        {
            double referenceCenterX = _bounds[_referenceIndex].Center.X;
            double maxCenterDistanceX = _bounds[_referenceIndex].Width / 3.0;

            foreach (int candidate in candidates)
            {
                double centerDistanceX = Math.Abs(_bounds[candidate].Center.X - referenceCenterX);
                if (centerDistanceX <= maxCenterDistanceX) return candidate;
            }

            return Tie;
        }

        /// <summary>
        /// The same test on the vertical axis, used for left and right neighbours with a third of
        /// the reference height.
        /// </summary>
        private int FindVerticalMatch(int[] candidates)
        {
            double referenceCenterY = _bounds[_referenceIndex].Center.Y;
            double maxCenterDistanceY = _bounds[_referenceIndex].Height / 3.0;

            foreach (int candidate in candidates)
            {
                double centerDistanceY = Math.Abs(_bounds[candidate].Center.Y - referenceCenterY);
                if (centerDistanceY <= maxCenterDistanceY) return candidate;
            }

            return Tie;
        }

        /// <summary>
        /// Screens whose right edge is at or left of the reference's left edge, nearest first.
        /// Touching screens count, and the reference itself is excluded unless it has zero width.
        /// The other three candidate lists mirror this for their own edges.
        /// </summary>
        private int[] LeftCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Right <= _bounds[_referenceIndex].Left)
                .OrderByDescending(i => _bounds[i].Right).ToArray();
        }

        private int[] RightCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Left >= _bounds[_referenceIndex].Right)
                .OrderBy(i => _bounds[i].Left).ToArray();
        }

        private int[] TopCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Bottom <= _bounds[_referenceIndex].Top)
                .OrderByDescending(i => _bounds[i].Bottom).ToArray();
        }

        private int[] BottomCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Top >= _bounds[_referenceIndex].Bottom)
                .OrderBy(i => _bounds[i].Top).ToArray();
        }

        private int[] IndexArray()
        {
            int n = _bounds.Length;
            var retVal = new int[n];
            for(int i = 0; i < n; i++)
            {
                retVal[i] = i;
            }

            return retVal;
        }
    }
}
