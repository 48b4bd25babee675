/*
 * Reasons for a brightness change; ScheduledDim and ResetDim are aliases sharing the values of
 * Animation and Reset.
 */
namespace Tobii.Experience.Streaming.Domain.Actions
{
    public enum BrightnessChangeCause
    {
        Animation,
        Reset,
        User,
        ScheduledDim = Animation,
        ResetDim = Reset
    }
}
