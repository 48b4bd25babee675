/*
 * Gives the current input time in ticks and can ignore input for some milliseconds.
 */
namespace Tobii.Experience.Streaming.Domain.Windows
{
    public interface ILastInputProvider
    {
        uint GetCurrentInputTimeTicks();
        void IgnoreInputForInterval(int ignoreInputTimeMs);
    }
}
