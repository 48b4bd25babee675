/*
 * Lists the states of a stream capability, from not available to ready to use.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{

    public enum CapabilityState
    {
        NotAvailable,
        AvailableButNotReadyToUse,
        ReadyToUse,
    }
}
