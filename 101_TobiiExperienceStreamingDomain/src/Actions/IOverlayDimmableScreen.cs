/*
 * A dimmable screen that also exposes settable bounds as a NETCommon Rectangle.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IOverlayDimmableScreen : IDimmableScreen
    {
        Rectangle Bounds { get; set; }
    }
}
