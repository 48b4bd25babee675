/*
 * Creates presence engines that all share the component factory, state manager and device status
 * manager given to its constructor.
 */
using System;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking
{
    internal class EyeTrackingEnginePresenceFactory : IEyeTrackingEnginePresenceFactory
    {
        private readonly IStateManager _stateManager;
        private readonly IEyeTrackingComponentFactory _componentFactory;
        private readonly IDeviceStatusManager _deviceStatusManager;

        internal EyeTrackingEnginePresenceFactory(IEyeTrackingComponentFactory componentFactory, IStateManager stateManager, IDeviceStatusManager deviceStatusManager)
        {
            this._componentFactory = componentFactory;
            this._stateManager = stateManager;
            this._deviceStatusManager = deviceStatusManager;
        }


        /// <summary>
        /// As an explicit interface implementation, this is callable only through
        /// IEyeTrackingEnginePresenceFactory. Each call builds a new engine wired to the given raw
        /// presence data handler.
        /// </summary>
        IEyeTrackingEngine IEyeTrackingEnginePresenceFactory.CreateEyeTrackingEnginePresence(EventHandler<RawPresenceDataEventArgs> rawPresenceDataReceiver)
        {
            return new EyeTrackingEnginePresence(this._componentFactory, this._stateManager, rawPresenceDataReceiver, this._deviceStatusManager);
        }
    }
}
