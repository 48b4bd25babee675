/*
 * Joins the singleton subscription contract with webcam selection and adds Subscribe, which gives
 * out per-caller webcam-selection subscriptions.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API.CustomStream;

namespace Tobii.Tech.NETCommon.TrackingDevice.CommandInterfaceHandling
{
    public interface IWebcameraSelectionSingletonSubscription : ICommandInterfaceSingletonSubscription, IWebcameraSelectionSubscription
    {
        IWebcameraSelectionSubscription Subscribe();
    }
}
