/*
 * Clamps a target point in place through a ref parameter and returns a bool.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Snapping
{
    public interface IBoundsClamper
    {
        bool TryClamp(ref Vector2 target);
    }
}
