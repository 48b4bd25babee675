/*
 * Lists how a calibration operation ended: success, cancellation, or one of four failure values.
 */
namespace Tobii.QuavaRia.Common.Data
{
    public enum CalibrationOperationOutcome
    {
        Successful,
        Canceled,
        FailedDueToInsufficientData,
        FailedDueToInvalidStimulus,
        FailedBecauseCannotRemovePoint,
        Failed,
    }
}
