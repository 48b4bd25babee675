/*
 * Calibration sound choices; None is zero, so None is the default.
 */
namespace Tobii.QuavaRia.Common.Settings
{
    public enum CalibrationSoundFeedback
    {
        None,
        Beep
    }
}
