/*
 * MEF-exported factory for the objects that find, enumerate and select eye trackers and talk to
 * them. CreateDeviceSelector chains the others: it builds a USB tracker finder, wraps it in a
 * device enumerator, and wraps that in a DeviceSelector. The finder type depends on a debug flag
 * in state. The other methods return a new object per call, except CreateConfigurationProvider.
 */
using System;
using System.ComponentModel.Composition;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Usb;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Config;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Components;

namespace Tobii.EyeX.EyeTracking
{

    [Export(typeof (IEyeTrackingComponentFactory))]
    public class EyeTrackingComponentFactory : IEyeTrackingComponentFactory
    {
        private readonly IConfigurationProvider _configurationProvider;
        private readonly IStateManager _stateManager;
        private readonly IStateComponentManager _componentStateManager;

        [ImportingConstructor]
        public EyeTrackingComponentFactory([Import] IConfigurationProvider configurationProvider, [Import] IStateManager stateManager)
        {
            this._configurationProvider = configurationProvider;
            this._stateManager = stateManager;
        }

        /// <summary>
        /// Returns the instance injected at construction, so every call yields the same object.
        /// </summary>
        public IConfigurationProvider CreateConfigurationProvider()
        {
            return this._configurationProvider;
        }

        public IConfigurableEyeTracker CreateConfigurableEyeTracker(Uri url)
        {
            return new ConfigurableEyeTracker(url);
        }

        public IPresenceDevice CreatePresenceDevice(Uri uri)
        {
            return new PresenceDevice(uri);
        }

        public IUsbTrackerFinder CreateUsbTrackerFinder()
        {
            // .Result blocks until the state lookup finishes. This reads the injected state
            // manager, not the one callers pass to the other methods.
            var debugState = this._stateManager.GetState("debug").Result;
            if (debugState != null)
            {
                this.LogInfo("CreateUsbTrackerFinder: debugState present!");
                bool usbTrackerPoller;
                // The poller is chosen only when debug.ETSimulator.usbTrackerPoller exists and is
                // true. A missing debug state, a missing key or false all lead to the watcher. Of
                // the two, only the poller also treats a running ETSimulator process as a tracker.
                if (debugState.TryGetValue(out usbTrackerPoller,
                                       "debug.ETSimulator.usbTrackerPoller"))
                {
                    if (usbTrackerPoller)
                    {
                        this.LogInfo("CreateUsbTrackerFinder: Creating UsbTrackerPoller");
                        return new UsbTrackerPoller();
                    }
                }
            }
            this.LogInfo("CreateUsbTrackerFinder: Creating UsbTrackerWatcher");
            return new UsbTrackerWatcher();
        }

        public IConfigApplicationLauncher CreateApplicationLauncher(IStateManager stateManager)
        {
            return new ConfigApplicationLauncher(stateManager);
        }

        public IDeviceEnumerator CreateDeviceEnumerator(IStateManager stateManager, IUsbTrackerFinder usbTrackerFinder)
        {
            // The enumerator uses the finder supplied by the caller.
            return new DeviceEnumerator(stateManager, usbTrackerFinder, _configurationProvider);
        }

        public IDeviceSelector CreateDeviceSelector(IStateManager stateManager)
        {
            // This builds the finder that CreateDeviceEnumerator passes to the enumerator.
            return new DeviceSelector(this.CreateDeviceEnumerator(stateManager, this.CreateUsbTrackerFinder()), stateManager);
        }

    }
}
