/*
 * Maps a head direction to the index of the screen lying in that direction from the tracked
 * screen. The constructor does all the work once. It turns every screen into a rectangle and sorts
 * screens into left, top, right and bottom candidate lists. Then, for each of the eight neighbour
 * directions, it shifts the tracked screen's rectangle by one screen width and/or height and picks
 * the candidate that overlaps it best. Map is then a plain lookup of stored indices, so a changed
 * screen layout needs a new instance.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention
{
    internal sealed class DisplayAttentionMapper : IDisplayAttentionMapper
    {
        /// <summary>
        /// Same order as the screens array given to the constructor; every stored or returned index
        /// refers into it.
        /// </summary>
        private readonly Rectangle[] _screenBounds;

        /// <summary>
        /// Index of the tracked screen; NoScreen (-1) turns every lookup into NoScreen.
        /// </summary>
        private readonly int _referenceIndex;
        /// <summary>
        /// Each neighbour is NoScreen when no candidate passes FindMatch. When the reference index
        /// is NoScreen these keep their default 0, but Map returns before reading them.
        /// </summary>
        private readonly int _topLeft;
        private readonly int _top;
        private readonly int _topRight;
        private readonly int _left;
        private readonly int _right;
        private readonly int _bottomLeft;
        private readonly int _bottom;
        private readonly int _bottomRight;

        /// <summary>
        /// Minimum share of the smaller rectangle's area that the overlap must cover for a
        /// candidate to count.
        /// </summary>
        private const double AreaThreshold = 0.2; // 20%

        public DisplayAttentionMapper(ScreenInformation[] screens, int trackedScreenIndex)
        {
            _screenBounds = ToRects(screens);
            _referenceIndex = trackedScreenIndex;

            if (_referenceIndex == DisplayAttentionModel.NoScreen)
            {
                return;
            }

            // Diagonals reuse the top and bottom lists, so a diagonal screen must first pass the
            // vertical filter; its horizontal placement is tested only by the overlap in
            // FindMatch.
            int[] leftCandidates = LeftCandidates();
            int[] topCandidates = TopCandidates();
            int[] rightCandidates = RightCandidates();
            int[] bottomCandidates = BottomCandidates();

            _left = FindLeft(leftCandidates);
            _right = FindRight(rightCandidates);
            _top = FindTop(topCandidates);
            _bottom = FindBottom(bottomCandidates);

            _topLeft = FindTopLeft(topCandidates);
            _topRight = FindTopRight(topCandidates);
            _bottomLeft = FindBottomLeft(bottomCandidates);
            _bottomRight = FindBottomRight(bottomCandidates);
        }

        /// <inheritdoc />
        public int Map(HeadDirection direction)
        {
            if (_referenceIndex == DisplayAttentionModel.NoScreen)
            {
                return DisplayAttentionModel.NoScreen;
            }

            switch (direction)
            {
                case Direction.HeadDirection.TopLeft:     return _topLeft;
                case Direction.HeadDirection.Top:         return _top;
                case Direction.HeadDirection.TopRight:    return _topRight;
                case Direction.HeadDirection.Left:        return _left;
                // Center maps to the tracked screen itself; any other value, such as an invalid
                // direction, falls to the default and gives NoScreen.
                case Direction.HeadDirection.Center:      return _referenceIndex;
                case Direction.HeadDirection.Right:       return _right;
                case Direction.HeadDirection.BottomLeft:  return _bottomLeft;
                case Direction.HeadDirection.Bottom:      return _bottom;
                case Direction.HeadDirection.BottomRight: return _bottomRight;
                default:                                  return DisplayAttentionModel.NoScreen;
            }
        }

        /// <summary>
        /// Probes one tracked-screen width to the left; the other Find methods differ only in the
        /// sign and axis of the offset, and the diagonals shift on both axes.
        /// </summary>
        private int FindLeft(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(-_screenBounds[_referenceIndex].Width, 0);
            return FindMatch(candidates, matchingRect);
        }

        private int FindRight(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(_screenBounds[_referenceIndex].Width, 0);
            return FindMatch(candidates, matchingRect);
        }

        private int FindTop(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(0, -_screenBounds[_referenceIndex].Height);
            return FindMatch(candidates, matchingRect);
        }

        private int FindBottom(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(0, _screenBounds[_referenceIndex].Height);
            return FindMatch(candidates, matchingRect);
        }

        private int FindTopLeft(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(-_screenBounds[_referenceIndex].Width, -_screenBounds[_referenceIndex].Height);
            return FindMatch(candidates, matchingRect);
        }

        private int FindTopRight(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(_screenBounds[_referenceIndex].Width, -_screenBounds[_referenceIndex].Height);
            return FindMatch(candidates, matchingRect);
        }

        private int FindBottomLeft(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(-_screenBounds[_referenceIndex].Width, _screenBounds[_referenceIndex].Height);
            return FindMatch(candidates, matchingRect);
        }

        private int FindBottomRight(int[] candidates)
        {
            Rectangle matchingRect = _screenBounds[_referenceIndex];
            matchingRect.Offset(_screenBounds[_referenceIndex].Width, _screenBounds[_referenceIndex].Height);
            return FindMatch(candidates, matchingRect);
        }

        /// <summary>
        /// Scores each candidate by overlap divided by the smaller of the two areas, so a small
        /// screen lying fully inside the probe scores 1. Example with a 1920x1080 tracked screen at
        /// (0,0): a left screen at (-1920,900) meets the probe at (-1920,0) in a 1920x180 strip,
        /// 345600 / 2073600 ≈ 0.17, below 0.2, so it is rejected.
        /// </summary>
        private int FindMatch(int[] candidates, Rectangle matchingRect)
        {
            var max = 0.0;
            var match = DisplayAttentionModel.NoScreen;
            foreach (int c in candidates)
            {
                var rct = _screenBounds[c];
                // The smaller area is taken before Intersection turns rct into the overlap.
                var area = matchingRect.Area > rct.Area ? rct.Area : matchingRect.Area;
                rct.Intersection(matchingRect);

                // The largest absolute overlap wins; on a tie the strict comparison keeps the
                // earlier candidate, which is the nearest one given the list ordering.
                if (rct.Area / area > AreaThreshold)
                {
                    if (rct.Area > max)
                    {
                        max = rct.Area;
                        match = c;
                    }
                }
            }
            return match;
        }

        /// <summary>
        /// A left candidate has its centre at or left of the tracked screen's left edge, and its
        /// right edge at most half its own width short of that edge; with the edge at 0, a
        /// 1920-wide screen may end as far left as -960. The list is ordered nearest edge first,
        /// and the other three lists mirror this per side.
        /// </summary>
        private int[] LeftCandidates()
        {
            return IndexArray().Where(i => _screenBounds[i].Center.X <= _screenBounds[_referenceIndex].Left && _screenBounds[i].Right >= _screenBounds[_referenceIndex].Left - _screenBounds[i].Width / 2).OrderByDescending(i => _screenBounds[i].Right).ToArray();
        }

        private int[] RightCandidates()
        {
            return IndexArray().Where(i => _screenBounds[i].Center.X >= _screenBounds[_referenceIndex].Right && _screenBounds[i].Left <= _screenBounds[_referenceIndex].Right + _screenBounds[i].Width / 2).OrderBy(i => _screenBounds[i].Left).ToArray();
        }

        private int[] TopCandidates()
        {
            return IndexArray().Where(i => _screenBounds[i].Center.Y <= _screenBounds[_referenceIndex].Top && _screenBounds[i].Bottom >= _screenBounds[_referenceIndex].Top - _screenBounds[i].Height / 2).OrderByDescending(i => _screenBounds[i].Bottom).ToArray();
        }

        private int[] BottomCandidates()
        {
            return IndexArray().Where(i => _screenBounds[i].Center.Y >= _screenBounds[_referenceIndex].Bottom && _screenBounds[i].Top <= _screenBounds[_referenceIndex].Bottom + _screenBounds[i].Height / 2).OrderBy(i => _screenBounds[i].Top).ToArray();
        }

        private IEnumerable<int> IndexArray()
        {
            return Enumerable.Range(0, _screenBounds.Length).Select(value => value);
        }

        /// <summary>
        /// Position comes from GetDiuScreenLeft/Top; size is the device bounds divided by the
        /// per-axis WindowsScaling, so 3840x2160 at scaling 2 becomes 1920x1080.
        /// </summary>
        private static Rectangle[] ToRects(ScreenInformation[] screens)
        {
            int numScreens = screens.Length;
            var rects = new Rectangle[numScreens];
            for (int i = 0; i < numScreens; i++)
            {
                rects[i] = new Rectangle(screens[i].GetDiuScreenLeft(), screens[i].GetDiuScreenTop(), screens[i].DeviceBounds.Width / screens[i].WindowsScaling.X, screens[i].DeviceBounds.Height / screens[i].WindowsScaling.Y);
            }
            return rects;
        }
    }
}
