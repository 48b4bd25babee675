/*
 * Describes one rectangular region of a screen; the constructor copies each argument into a
 * get-only property, so an instance never changes afterwards.
 */
namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    using Tobii.Tech.NETCommon.Mathematics;

    public class ScreenRegion : IScreenRegion
    {
        /// <summary>
        /// Chooses how a screen is split: the number after X is the count of equal-width slices
        /// laid side by side, and Center1X1 keeps the whole screen as one center region.
        /// </summary>
        public enum RegionPattern
        {
            Center1X1,
            /// <summary>
            /// Vertical = Horizontal line
            /// </summary>
            Vertical1X1,
            Vertical1X2,
            Vertical1X3
        }

        public string ScreenId { get; }

        public Rectangle WorkArea { get; }

        public Rectangle DiuWorkArea { get; }

        public bool Primary { get; }

        public RegionPosition Position { get; }

        /// <summary>
        /// Physical size relative to the tracked screen, per axis, when built by
        /// ScreenRegionEnumHelper.
        /// </summary>
        public Vector2 Ratio { get; }

        public Vector2 Scaling { get; }

        /// <summary>
        /// Physical width over a fixed reference width when built by ScreenRegionEnumHelper; it
        /// defaults to 1 when the caller omits it.
        /// </summary>
        public double HorizonalDegreeWeight { get; }

        public ScreenRegion(string id, Rectangle rect, Rectangle scaledRect, bool primary, RegionPosition regionPosition, Vector2 ratio, Vector2 scaling, double horizonalDegreeWeight = 1)
        {
            ScreenId = id;
            WorkArea = rect;
            Primary = primary;
            Position = regionPosition;
            Ratio = ratio;
            Scaling = scaling;
            DiuWorkArea = scaledRect;
            HorizonalDegreeWeight = horizonalDegreeWeight;
        }
    }
}
