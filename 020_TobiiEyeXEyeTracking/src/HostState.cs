/*
 * Whether a host has been started or is idle; Idle is the zero default.
 */
namespace Tobii.EyeX.EyeTracking
{
    internal enum HostState
    {
        Idle,
        Started
    }
}
