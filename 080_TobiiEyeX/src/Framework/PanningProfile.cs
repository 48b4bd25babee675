/*
 * Profiles numbered 1 to 7; the two mixed orders, vertical-then-horizontal and
 * horizontal-then-vertical, are distinct values 5 and 7.
 */
namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the panning profile.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum PanningProfile
    {
        None = 1,
        Reading = 2,
        Horizontal = 3,
        Vertical = 4,
        VerticalFirstThenHorizontal = 5,
        Radial = 6,
        HorizontalFirstThenVertical = 7
    }
}
