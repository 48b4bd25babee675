/*
 * Joins singleton command-interface handling with the calibration operations; Subscribe returns an
 * ICalibrationSubscription, and Unsubscribe is inherited.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API.Calibration;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    public interface ICalibrationSingletonSubscription : ICommandInterfaceSingletonSubscription, API.Calibration.ICalibrationSubscription
    {
        API.Calibration.ICalibrationSubscription Subscribe();
    }
}
