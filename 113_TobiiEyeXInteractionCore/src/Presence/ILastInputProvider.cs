namespace Tobii.EyeX.Interaction.Core.Presence
{
    /// <summary>
    /// Gives the current input time in ticks and can ignore input for a span in milliseconds.
    /// </summary>
    public interface ILastInputProvider
    {
        uint GetCurrentInputTimeTicks();
        void IgnoreInputForInterval(int ignoreInputTimeMs);
    }
}
