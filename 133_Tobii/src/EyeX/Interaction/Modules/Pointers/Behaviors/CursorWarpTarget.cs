using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Where a warp behavior wants the cursor: the target point, the bounds it is kept within and the relaxed
    /// bounds passed on to the cursor warper, and the area the cursor has to be in for the warp to apply.
    /// </summary>
    public struct CursorWarpTarget
    {
        public static readonly CursorWarpTarget Invalid = new CursorWarpTarget();

        public CursorWarpTarget(Vector2 target, Rectangle bounds, Rectangle relaxedBounds, Rectangle cursorArea, bool isValid)
        {
            Target = target;
            Bounds = bounds;
            RelaxedBounds = relaxedBounds;
            CursorArea = cursorArea;
            IsValid = isValid;
        }

        public Vector2 Target { get; }

        public Rectangle Bounds { get; }

        public Rectangle RelaxedBounds { get; }

        public Rectangle CursorArea { get; }

        public bool IsValid { get; }

        public override string ToString()
        {
            return IsValid ? $"{Target} in {Bounds}" : "Invalid";
        }
    }
}
