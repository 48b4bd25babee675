/*
 * Kinds of focus change on a point: gained, lost, maintained.
 */
namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public enum FocusType
    {
        Gained,
        Lost,
        Maintained
    }
}
