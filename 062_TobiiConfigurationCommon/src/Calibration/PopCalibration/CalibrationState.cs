/*
 * Stages of a calibration run, in order: init, one point, three, three more, completed.
 */
namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public enum CalibrationState
    {
        Init,
        FirstCalibrationSinglePoint,
        SecondCalibrationThreePoints,
        ThirdCalibrationThreePoints,
        Completed
    }
}
