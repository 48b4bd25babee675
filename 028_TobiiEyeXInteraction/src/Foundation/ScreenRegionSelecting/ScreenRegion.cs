/*
 * Describes one dockable screen area as four rectangles and builds the standard set of seven areas
 * from a screen's bounds. Each region pairs the area a window occupies when docked with a larger
 * area used for the docking animation. It also holds a gaze area that tentatively selects the
 * region and a smaller highlight area inside that gaze area. The gaze and highlight rectangles sit
 * on the screen's edges and corners and extend past the screen.
 */
using System.Windows;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting
{
    /// <summary>
    /// Immutable after construction: every property has a private setter and is assigned once in
    /// the constructor.
    /// </summary>
    public class ScreenRegion
    {
        public string Name { get; private set; }
        public Rect DockingBounds { get; private set; }
        public Rect DockingAnimationBounds { get; private set; }
        public Rect InteractorTentativeGazeBounds { get; private set; }
        public Rect InteractorHighlightBounds { get; private set; }

        public ScreenRegion(string name, Rect dockingBounds, Rect dockingAnimationBounds, Rect interactorTentativeGazeBounds, Rect interactorHighlightBounds)
        {
            Name = name;
            DockingBounds = dockingBounds;
            DockingAnimationBounds = dockingAnimationBounds;
            InteractorTentativeGazeBounds = interactorTentativeGazeBounds;
            InteractorHighlightBounds = interactorHighlightBounds;
        }

        /// <summary>
        /// Every rectangle is derived from halves and quarters of the screen. For bounds
        /// (0,0,1920,1080): halfWidth is 960, halfHeight 540, diagHighlightWidth 480,
        /// diagHighlightHeight 270, topBarHeight 162 (15% of height) and sidesBarHeight 288 (15% of
        /// width). Rect forbids negative sizes, so passing Rect.Empty, whose width is negative
        /// infinity, makes a Rect constructor throw ArgumentException.
        /// </summary>
        public static ScreenRegion[] CreateDockRegions(Rect screenBounds)
        {
            var topBarHeight = screenBounds.Height * 0.15;
            var sidesBarHeight = screenBounds.Width * 0.15;
            var halfWidth = screenBounds.Width/2;
            var halfHeight = screenBounds.Height/2;
            var diagHighlightBoundsScale = 0.5;
            var diagHighlightWidth = halfWidth * diagHighlightBoundsScale;
            var diagHighlightHeight = halfHeight * diagHighlightBoundsScale;
            // These are the outer left and top edges shared by the corner gaze and highlight
            // rectangles: -480 and -270 in the 1920x1080 example.
            var leftGazeBounds = screenBounds.Left - diagHighlightWidth;
            var topGazeBounds = screenBounds.Top - diagHighlightHeight;

            // Corner gaze rectangles are centred on a screen corner and reach half outside: here
            // (-480,-270,960,540) around (0,0). The highlight is three quarters of that size and
            // stays flush with the outer corner: (-480,-270,720,405).
            var upperLeft = new ScreenRegion(
                name: "Upper left",
                dockingBounds: new Rect(screenBounds.Left, screenBounds.Top, halfWidth, halfHeight),
                dockingAnimationBounds: new Rect(screenBounds.Left - halfWidth, screenBounds.Top - halfHeight,
                    halfWidth*2, halfHeight*2),
                interactorTentativeGazeBounds: new Rect(screenBounds.Left - diagHighlightWidth, screenBounds.Top - diagHighlightHeight, diagHighlightWidth*2, diagHighlightHeight*2),
                interactorHighlightBounds: new Rect(leftGazeBounds, topGazeBounds, diagHighlightWidth*1.5, diagHighlightHeight*1.5)
                );

            // This is the upper-left layout mirrored horizontally. Gaze (1440,-270,960,540) is
            // centred on (1920,0). The highlight starts at 960+720=1680, so its right edge at 2400
            // meets the gaze rectangle's outer edge.
            var upperRight = new ScreenRegion(
                name: "Upper right",
                dockingBounds: new Rect(screenBounds.Left + halfWidth, screenBounds.Top, halfWidth, halfHeight),
                dockingAnimationBounds: new Rect(screenBounds.Left + halfWidth, screenBounds.Top - halfHeight,
                    halfWidth*2, halfHeight*2),
                interactorTentativeGazeBounds: new Rect(screenBounds.Left + halfWidth + diagHighlightWidth,
                    screenBounds.Top - diagHighlightHeight, diagHighlightWidth*2, diagHighlightHeight*2),
                interactorHighlightBounds: new Rect(screenBounds.Left + halfWidth + diagHighlightWidth * 1.5, topGazeBounds,
                    diagHighlightWidth*1.5, diagHighlightHeight*1.5)
                );

            // Lower corners shift down by halfHeight. Gaze (-480,810,960,540) is centred on
            // (0,1080), and the highlight, starting at y 945, ends at 1350, the gaze rectangle's
            // bottom.
            var bottomLeft = new ScreenRegion(
                name: "Lower left",
                dockingBounds: new Rect(screenBounds.Left, screenBounds.Top + halfHeight, halfWidth, halfHeight),
                dockingAnimationBounds: new Rect(screenBounds.Left - halfWidth, screenBounds.Top + halfHeight,
                    halfWidth*2, halfHeight*2),
                interactorTentativeGazeBounds: new Rect(screenBounds.Left - diagHighlightWidth,
                    screenBounds.Top + halfHeight + diagHighlightHeight, diagHighlightWidth*2, diagHighlightHeight*2),
                interactorHighlightBounds: new Rect(leftGazeBounds,
                    screenBounds.Top + halfHeight + diagHighlightHeight*1.5, diagHighlightWidth*1.5, diagHighlightHeight*1.5)
                );

            var bottomRight = new ScreenRegion(
                name: "Lower right",
                dockingBounds: new Rect(screenBounds.Left + halfWidth, screenBounds.Top + halfHeight, halfWidth, halfHeight),
                dockingAnimationBounds: new Rect(screenBounds.Left + halfWidth, screenBounds.Top + halfHeight,
                    halfWidth*2, halfHeight*2),
                interactorTentativeGazeBounds: new Rect(screenBounds.Left + halfWidth + diagHighlightWidth,
                    screenBounds.Top + halfHeight + diagHighlightHeight, diagHighlightWidth*2, diagHighlightHeight*2),
                interactorHighlightBounds: new Rect(screenBounds.Left + halfWidth + diagHighlightWidth*1.5,
                    screenBounds.Top + halfHeight + diagHighlightHeight*1.5, diagHighlightWidth*1.5,
                    diagHighlightHeight*1.5)
                );

            // Side gaze areas run vertically between the corner areas, from 270 to 810 in the
            // example, and straddle the edge: (-288,270,576,540). The highlight keeps the outer
            // three quarters: (-288,270,432,540).
            var left = new ScreenRegion(
                name: "Left",
                dockingBounds: new Rect(screenBounds.Left, screenBounds.Top, halfWidth, screenBounds.Height),
                dockingAnimationBounds: new Rect(screenBounds.Left - halfWidth, screenBounds.Top, halfWidth*2,
                    screenBounds.Height),
                interactorTentativeGazeBounds: new Rect(screenBounds.Left - sidesBarHeight, screenBounds.Top + diagHighlightHeight,
                    sidesBarHeight*2, screenBounds.Height - diagHighlightHeight*2),
                interactorHighlightBounds: new Rect(screenBounds.Left - sidesBarHeight, screenBounds.Top + diagHighlightHeight,
                    sidesBarHeight*1.5, screenBounds.Height - diagHighlightHeight*2)
                );

            // Unlike the other regions, the top docking rectangle covers the whole screen. Its
            // gaze area spans horizontally between the corner areas at (480,-162,960,324). Its
            // highlight uses the corner height rather than topBarHeight: (480,-270,960,405).
            var top = new ScreenRegion(
                name: "Top",
                dockingBounds: new Rect(screenBounds.Left, screenBounds.Top, screenBounds.Width, screenBounds.Height),
                dockingAnimationBounds: new Rect(screenBounds.Left, screenBounds.Top - screenBounds.Height,
                    screenBounds.Width, screenBounds.Height*2),
                interactorTentativeGazeBounds: new Rect(screenBounds.Left + diagHighlightWidth, screenBounds.Top - topBarHeight,
                    screenBounds.Width - diagHighlightWidth*2, topBarHeight*2),
                interactorHighlightBounds: new Rect(screenBounds.Left + diagHighlightWidth, topGazeBounds,
                    screenBounds.Width - diagHighlightWidth*2, diagHighlightHeight*1.5)
                );

            // These rectangles are measured from the right edge. Gaze (1632,270,576,540) is
            // centred on x 1920. The highlight starts at 1920-144=1776 and ends at 2208, flush
            // with the gaze rectangle's outer edge.
            var right = new ScreenRegion(
                name: "Right",
                dockingBounds: new Rect(screenBounds.Right - halfWidth, screenBounds.Top, halfWidth,
                    screenBounds.Height),
                dockingAnimationBounds: new Rect(screenBounds.Right - halfWidth, screenBounds.Top, halfWidth*2,
                    screenBounds.Height),
                interactorTentativeGazeBounds: new Rect(screenBounds.Right - sidesBarHeight,
                    screenBounds.Top + diagHighlightHeight, sidesBarHeight*2, screenBounds.Height - diagHighlightHeight*2),
                interactorHighlightBounds: new Rect(screenBounds.Right - sidesBarHeight*0.5,
                    screenBounds.Top + diagHighlightHeight, sidesBarHeight*1.5, screenBounds.Height - diagHighlightHeight*2)
                );

            // Sides come first and corners last, which differs from the order in which the regions
            // are built.
            return new[] { top, left, right, upperLeft, upperRight, bottomLeft, bottomRight };
        }
    }
}
