/*
 * Calibration outcomes with explicit numeric values; zero means success.
 */
namespace Tobii.Configuration.Common.Calibration
{
    public enum CalibrationResult
    {
        Success = 0,
        AllPointsFailed = 1,
        CalibrationError = 2,
        ConnectionError = 3,
        Aborted = 4,
    }
}
