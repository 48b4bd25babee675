/*
 * Immutable outcome of one gaze validation run: whether it passed, plus the multi-line report text
 * that the validator built.
 */
namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.GazeValidation
{
    public class GazePointValidationResult
    {
        public GazePointValidationResult(bool passed, string message)
        {
            Passed = passed;
            Message = message;
        }

        public bool Passed { get; }
        public string Message { get; }
    }
}
