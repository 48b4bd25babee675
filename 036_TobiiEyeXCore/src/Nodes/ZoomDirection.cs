/*
 * Two zoom directions; ZoomIn has the value 0, so it is the default.
 */
namespace Tobii.EyeX.Core.Nodes
{
    internal enum ZoomDirection
    {
        ZoomIn,
        ZoomOut,
    }
}
