/*
 * Declares a factory that builds either a WMI-backed or an overlay-backed dimmable screen from
 * screen information passed by reference.
 */
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.Experience.Streaming.Actions.DimScreen
{
    public interface IDimmableScreenFactory
    {
        IWmiDimmableScreen CreateWmiDimmableScreen(ref ScreenInformation screen);
        IOverlayDimmableScreen CreateOverlayDimmableScreen(ref ScreenInformation screen);
    }
}
