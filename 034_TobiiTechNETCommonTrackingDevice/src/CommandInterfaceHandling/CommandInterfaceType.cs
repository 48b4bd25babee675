/*
 * Lists the command interface kinds that ICommandInterfaceManager.Subscribe can return.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{

    public enum CommandInterfaceType
    {
        FaceIdEnrollment,
        CustomCommands,
        Calibration,
        WebcameraSelection,
    }
}
