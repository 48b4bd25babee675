/*
 * Contract that builds an engine delivering raw presence data to the given handler.
 */
namespace Tobii.EyeX.EyeTracking
{
    using System;

    public interface IEyeTrackingEnginePresenceFactory
    {
        IEyeTrackingEngine CreateEyeTrackingEnginePresence(EventHandler<RawPresenceDataEventArgs> rawPresenceDataReceiver);
    }
}
