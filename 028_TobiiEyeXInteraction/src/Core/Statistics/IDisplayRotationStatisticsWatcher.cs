namespace Tobii.EyeX.Interaction.Core.Statistics
{
    /// <summary>
    /// Records the tracked monitor's rotation whenever it changes, from its construction on.
    /// </summary>
    public interface IDisplayRotationStatisticsWatcher
    {
    }
}
