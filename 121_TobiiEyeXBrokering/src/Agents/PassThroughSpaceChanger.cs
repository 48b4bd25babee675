/*
 * Space changer whose conversions all return their argument unchanged, so millimetre and pixel
 * values are treated as the same. ClientAgentBase installs it when a setCoordinateSpace request
 * asks for the "mm" type.
 */
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Brokering.Agents;

public class PassThroughSpaceChanger : ISpaceChanger
{
    public Vector2 ToPixelUnit(Vector2 pointMm) => pointMm;

    public Vector2 ToMmUnit(Vector2 pointPixel) => pointPixel;

    public Size ToMm(Size sizePixel) => sizePixel;

    public Size ToPixel(Size sizeMm) => sizeMm;

    public Vector2 ToPixelSpace(Vector2 pointMm) => pointMm;

    public Rectangle ToPixelSpace(Rectangle rect) => rect;

    public Vector2 ToMmSpace(Vector2 pointPixel) => pointPixel;

    public Rectangle ToMmSpace(Rectangle rect) => rect;
}
