/*
 * Provides the screen bounds plus the left edge, width and height in Diu units.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public interface IScreenInfo
    {
        double GetDiuScreenHeight();
        double GetDiuScreenLeft();
        double GetDiuScreenWidth();

        Rectangle Bounds { get; }
    }
}
