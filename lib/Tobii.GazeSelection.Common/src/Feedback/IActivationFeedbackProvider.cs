namespace Tobii.GazeSelection.Common.Feedback
{
    using ZalreRia.SharedComponents.Feedback;

    /// <summary>
    /// The feedback shown while a gaze activation (dwell) runs; null when none is to be shown.
    /// </summary>
    public interface IActivationFeedbackProvider
    {
        IFeedbackView CurrentFeedback { get; }
    }

    /// <summary>
    /// For sources that give no activation feedback.
    /// </summary>
    public class EmptyActivationFeedbackProvider : IActivationFeedbackProvider
    {
        public IFeedbackView CurrentFeedback
        {
            get { return null; }
        }
    }
}
