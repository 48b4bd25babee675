/*
 * Direction of a brightness change; Dimmed and Undimmed are aliases equal to Dim and Undim.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public enum BrightnessChangeDimState
    {
        Dim,
        Undim,
        Dimmed = Dim,
        Undimmed = Undim
    }
}
