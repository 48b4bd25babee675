namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Per-sample gaze quality flags and measures, all settable by the producer.
    /// </summary>
    public interface IGazeDataDiagnostics
    {
        /// <summary>
        /// Indicates whether the data from the tracker is valid.
        /// </summary>
        bool IsValid { get; set; }

        bool InFixation { get; set; }
        
        bool InSaccade { get; set; }

        double Noise { get; set; }

        double Quality { get; set; }
    }

}
