/*
 * Maps a head direction to the index of the screen lying that way from a reference screen in a
 * multi-screen layout. The constructor does all the work once. For each side it gathers the
 * screens lying wholly beyond the reference edge, nearest first, and picks one. It then derives
 * the four corners from the side results and replaces sides that have no screen with the
 * reference. Map(direction) afterwards only reads the stored indices. Indices are positions in the
 * bounds array, which ToBoundingRects builds in the same order as the screens array.
 */
using System;
using System.Linq;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors
{
    public sealed class DisplayAttentionMapper : IDisplayAttentionMapper
    {
        /// <summary>
        /// Marker for a side with no screen beyond it. It is also what Map returns for a direction
        /// outside its switch.
        /// </summary>
        private const int NoneIndex = -1;
        /// <summary>
        /// Marker for a side or corner where screens exist but none could be chosen. Unlike
        /// NoneIndex it is not replaced by the reference, so Map can return it.
        /// </summary>
        private const int FilteredIndex = -2;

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

        /// <summary>
        /// The tracked screen's index becomes the reference index.
        /// </summary>
        public DisplayAttentionMapper(ScreenInformation[] screens, int trackedScreenIndex)
            : this(ToBoundingRects(screens), trackedScreenIndex)
        { }

        public DisplayAttentionMapper(BoundingRect[] bounds, int referenceIndex)
        {
            _bounds = bounds;
            _referenceIndex = referenceIndex;

            var leftNeighbors = LeftCandidates();
            var topNeighbors = TopCandidates();
            var rightNeighbors = RightCandidates();
            var bottomNeighbors = BottomCandidates();

            // Left and right neighbours break ties by vertical alignment; top and bottom
            // neighbours break ties by horizontal alignment.
            _left = Map(leftNeighbors, FindVerticalMatch);
            _right = Map(rightNeighbors, FindVerticalMatch);
            _top = Map(topNeighbors, FindHorizontalMatch);
            _bottom = Map(bottomNeighbors, FindHorizontalMatch);

            // Corners must be derived here, before missing sides are replaced by the reference
            // below; afterwards MapCorner would take the reference index for a real neighbour.
            // Example: with one screen directly to the right and nothing else, topRight =
            // MapCorner(NoneIndex, right) gives the right screen, and topLeft =
            // MapCorner(NoneIndex, NoneIndex) gives the reference.
            _topLeft = MapCorner(_left, _top, _referenceIndex);
            _topRight = MapCorner(_top, _right, _referenceIndex);
            _bottomLeft = MapCorner(_left, _bottom, _referenceIndex);
            _bottomRight = MapCorner(_right, _bottom, _referenceIndex);

            // A side with no screen maps back to the reference, while a Filtered side stays
            // Filtered.
            if (_top == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex)
            {
                _top = _referenceIndex;
            }
            if (_left == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex)
            {
                _left = _referenceIndex;
            }
            if (_right == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex)
            {
                _right = _referenceIndex;
            }
            if (_bottom == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex)
            {
                _bottom = _referenceIndex;
            }
        }

        public int Map(Direction.HeadDirection direction)
        {
            switch (direction)
            {
                case Direction.HeadDirection.TopLeft:
                    return _topLeft;
                case Direction.HeadDirection.Top:
                    return _top;
                case Direction.HeadDirection.TopRight:
                    return _topRight;
                case Direction.HeadDirection.Left:
                    return _left;
                case Direction.HeadDirection.Center:
                    // Center always maps to the reference screen itself.
                    return _referenceIndex;
                case Direction.HeadDirection.Right:
                    return _right;
                case Direction.HeadDirection.BottomLeft:
                    return _bottomLeft;
                case Direction.HeadDirection.Bottom:
                    return _bottom;
                case Direction.HeadDirection.BottomRight:
                    return _bottomRight;
            }

            return Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex;
        }

        /// <summary>
        /// If one neighbour is None or Filtered, the corner takes the other one. If both are, it
        /// takes the reference. If both are real screens, the corner is Filtered, because neither
        /// side is preferred.
        /// </summary>
        private static int MapCorner(int firstNeighbor, int secondNeighbor, int referenceIndex)
        {
            switch (firstNeighbor)
            {
                case Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex:
                {
                    if (secondNeighbor == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex || secondNeighbor == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex)
                    {
                        return referenceIndex;
                    }

                    return secondNeighbor;
                }

                case Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex:
                {
                    if (secondNeighbor == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex || secondNeighbor == Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex)
                    {
                        return referenceIndex;
                    }

                    return secondNeighbor;
                }
            }

            switch (secondNeighbor)
            {
                case Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex:
                    return firstNeighbor;
                case Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex:
                    return firstNeighbor;
            }

            return Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex;
        }

        /// <summary>
        /// An empty list gives NoneIndex. A single candidate is taken without any alignment check.
        /// Only with two or more does the tie function decide, and it may return FilteredIndex.
        /// </summary>
        private static int Map(int[] candidates, Func<int[], int> tie)
        {
            switch (candidates.Length)
            {
                case 0:
                    return Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.NoneIndex;
                case 1:
                    return candidates[0];
                default:
                    return tie(candidates);
            }
        }

        /// <summary>
        /// Returns the first candidate, nearest first, whose horizontal center lies within a third
        /// of the reference width of the reference center. Example: a reference 1920 wide and
        /// centered at x=960 allows 640, so a candidate centered at 1920 (960 away) is skipped and
        /// one centered at 1200 is taken.
        /// </summary>
        private int FindHorizontalMatch(int[] candidates)
        {
            var center = _bounds[_referenceIndex].Center.X;
            var constraint = _bounds[_referenceIndex].Width/3;
            foreach (var candidate in candidates)
            {
                if (Math.Abs(_bounds[candidate].Center.X - center) <= constraint)
                {
                    return candidate;
                }
            }

            return Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex;
        }

        /// <summary>
        /// Same test on the vertical axis, using a third of the reference height.
        /// </summary>
        private int FindVerticalMatch(int[] candidates)
        {
            var center = _bounds[_referenceIndex].Center.Y;
            var constraint = _bounds[_referenceIndex].Height/3;
            foreach (var candidate in candidates)
            {
                if (Math.Abs(_bounds[candidate].Center.Y - center) <= constraint)
                {
                    return candidate;
                }
            }

            return Tobii.JalmeTro.Interaction.Modules.Pointers.Behaviors.DisplayAttentionMapper.FilteredIndex;
        }

        /// <summary>
        /// Screens whose right edge is at or left of the reference's left edge, so touching screens
        /// count. They are ordered by largest right edge first, making the closest one first. LINQ
        /// ordering is stable, so ties keep index order.
        /// </summary>
        private int[] LeftCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Right <= _bounds[_referenceIndex].Left)
                .OrderByDescending(i => _bounds[i].Right)
                .ToArray();
        }

        /// <summary>
        /// Screens whose left edge is at or beyond the reference's right edge, ordered by smallest
        /// left edge first.
        /// </summary>
        private int[] RightCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Left >= _bounds[_referenceIndex].Right)
                .OrderBy(i => _bounds[i].Left)
                .ToArray();
        }

        /// <summary>
        /// Screens whose bottom edge is no greater than the reference's top edge, ordered by
        /// largest bottom edge first.
        /// </summary>
        private int[] TopCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Bottom <= _bounds[_referenceIndex].Top)
                .OrderByDescending(i => _bounds[i].Bottom)
                .ToArray();
        }

        /// <summary>
        /// Screens whose top edge is no less than the reference's bottom edge, ordered by smallest
        /// top edge first.
        /// </summary>
        private int[] BottomCandidates()
        {
            return IndexArray()
                .Where(i => _bounds[i].Top >= _bounds[_referenceIndex].Bottom)
                .OrderBy(i => _bounds[i].Top)
                .ToArray();
        }

        /// <summary>
        /// Indices 0 to n-1, which each candidate query filters and orders.
        /// </summary>
        private int[] IndexArray()
        {
            var length = _bounds.Length;
            var indexArray = new int[length];
            for (var i = 0; i < length; ++i)
            {
                indexArray[i] = i;
            }
            return indexArray;
        }

        /// <summary>
        /// Keeps the array order, so an index into the result names the same screen as the
        /// trackedScreenIndex callers pass in.
        /// </summary>
        private static BoundingRect[] ToBoundingRects(ScreenInformation[] screens)
        {
            var length = screens.Length;
            var boundingRects = new BoundingRect[length];
            for (var i = 0; i < length; ++i)
            {
                boundingRects[i] = new BoundingRect(
                    screens[i].DeviceBounds.Left,
                    screens[i].DeviceBounds.Top,
                    screens[i].DeviceBounds.Right,
                    screens[i].DeviceBounds.Bottom);
            }
            return boundingRects;
        }
    }
}
