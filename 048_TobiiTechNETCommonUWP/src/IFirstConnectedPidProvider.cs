/*
 * Declares one read-write string property, FirstConnectedTobiiPID, for reading and storing a PID.
 */
namespace Tobii.Tech.NETCommon.UWP
{
    public interface IFirstConnectedPidProvider
    {
        string FirstConnectedTobiiPID { get; set; }
    }
}
