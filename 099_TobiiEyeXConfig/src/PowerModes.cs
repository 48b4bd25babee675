/*
 * Names three power modes with fixed numbers: Suspend 0, Resume 1, ConnectedStandby 2.
 */
namespace Tobii.EyeX.Config
{
    public enum PowerModes
    {
        Suspend = 0,
        Resume = 1,
        ConnectedStandby = 2
    }
}
