/*
 * The direction of a zoom: in or out.
 */
namespace Tobii.EyeX.Interaction.Core.Input.Runners
{
    public enum ZoomDirection
    {
        ZoomIn,
        ZoomOut,
    }
}
