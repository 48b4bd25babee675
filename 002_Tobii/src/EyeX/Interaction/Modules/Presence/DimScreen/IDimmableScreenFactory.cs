/*
 * Declares a factory turning a screen information record, passed by ref, into a dimmable screen.
 */
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public interface IDimmableScreenFactory
    {
        IDimmableScreen Create(ref ScreenInformation screen);
    }
}
