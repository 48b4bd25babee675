/*
 * Read-only description of one screen region: screen id, the WorkArea and DiuWorkArea rectangles,
 * primary flag, position, ratio, scaling and HorizonalDegreeWeight.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public interface IScreenRegion
    {
        string ScreenId { get; }
        Rectangle WorkArea { get; }
        bool Primary { get; }
        RegionPosition Position { get; }
        Vector2 Ratio { get; }
        Vector2 Scaling { get; }
        Rectangle DiuWorkArea { get; }

        double HorizonalDegreeWeight { get; }
    }
}
