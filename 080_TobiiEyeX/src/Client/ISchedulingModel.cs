namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A scheduling model that can be plugged into EyeX.
    /// </summary>
    public interface ISchedulingModel
    {
        /// <summary>
        /// Custom is 3, the same bits as Direct combined with UserFrame.
        /// </summary>
        SchedulingMode Mode { get; }
    }
}
