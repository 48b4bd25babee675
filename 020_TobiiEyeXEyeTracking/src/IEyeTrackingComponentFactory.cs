/*
 * Declares the factory for the tracker-side components: a configuration provider and launcher, an
 * eye tracker and a presence device for a given uri, a USB tracker finder, and a device enumerator
 * and selector, several of which take the shared state manager.
 */
using System;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.EyeTracking
{
    public interface IEyeTrackingComponentFactory
    {
        IConfigurationProvider CreateConfigurationProvider();
        IConfigurableEyeTracker CreateConfigurableEyeTracker(Uri url);
        IPresenceDevice CreatePresenceDevice(Uri uri);
        IUsbTrackerFinder CreateUsbTrackerFinder();
        IConfigApplicationLauncher CreateApplicationLauncher(IStateManager stateManager);
        IDeviceEnumerator CreateDeviceEnumerator(IStateManager stateManager, IUsbTrackerFinder usbTrackerFinder);
        IDeviceSelector CreateDeviceSelector(IStateManager stateManager);
    }
}
