/*
 * Why a calibration was reset: an error or a bad calibration.
 */
namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    public enum ResetReason
    {
        Error,
        BadCalibration
    }
}
