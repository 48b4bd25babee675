/*
 * Castle Windsor installer for the foundation layer. It first registers three objects taken from
 * the given Host as ready-made instances, then the device, launcher, snapping and screen region
 * components. It finishes with the state observers and stream providers through two helpers.
 * Windsor throws when the same implementation is registered twice in one container, so Install
 * must run only once per container.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;

using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Foundation.EngineStates;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Core.Snapping;
using Tobii.Experience.Streaming.Api.StreamSelectors;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Interaction;
using Tobii.Interaction.Model;
using Tobii.EyeX.ConfigLauncher.ConfigurationRequest;
using Tobii.Tech.NETCommon.TrackingDevice;
using Tobii.EyeX.Interaction.Foundation.Snapping;
using Tobii.EyeX.Interaction.Foundation.Gaze;
using Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting;
using Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.ViewModels;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public class FoundationInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Source of the context, streams and host instances that the container hands out.
        /// </summary>
        readonly Host _host;

        public FoundationInstaller(Host host)
        {
            _host = host;
        }

        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // Instance registrations hand out the objects the host already built, and the IHost,
            // Host entry forwards both service types to that one instance. IsFallback marks a
            // default that Windsor uses only when no non-fallback component for the same service
            // is registered, in whatever order, so another installer can replace it. Entries
            // without a lifestyle take the container default, singleton in Windsor unless
            // configured otherwise. Class-only entries such as ScreenRegionSelector resolve by
            // that class.
            container.Register(
                Component.For<IContext>().Instance(_host.Context),
                Component.For<GlobalDataStreamAgent>().Instance(_host.Streams),
                Component.For<IHost, Host>().Instance(_host),
                Component.For<IConfigurationFlowLauncher>().ImplementedBy<ConfigurationFlowLauncher>(),
                Component.For<ISnappingAssistant>().ImplementedBy<InteractorSnappingAssistant>(),
                Component.For<ScreenRegionSelector>(),
                Component.For<ScreenRegionSelectorViewModel>(),
                Component.For<ITrackingDeviceCapabilityProvider>().ImplementedBy<TrackingDeviceCapabilityProvider>().IsFallback(),
                Component.For<GuestCalibrationLauncher>(),
                Component.For<IConfigurationAppLauncher>().ImplementedBy<ConfigurationAppLauncher>().LifestyleSingleton().IsFallback(),
                Component.For<ILastConnectedDeviceManager>().ImplementedBy<LastConnectedDeviceManager>().LifestyleSingleton(),
                Component.For<IDeviceDiscovery>().ImplementedBy<DeviceDiscovery>().LifestyleSingleton(),
                Component.For<LastConnectedDeviceStorage>().LifestyleSingleton()
            );
            // Windsor checks dependencies when a component is resolved, not when it is registered,
            // so the helpers can run after the main batch.
            RegisterStateHelpers(container);
            RegisterStreamHelpers(container);
        }

        /// <summary>
        /// Most observers here are fallback singletons that a non-fallback registration can
        /// override. TrackingDeviceStatusProvider and the two observers registered by concrete
        /// class are neither fallback nor given an explicit lifestyle.
        /// </summary>
        void RegisterStateHelpers(IWindsorContainer container)
        {
            container.Register(
                Component.For<ITrackingDeviceStatusProvider>().ImplementedBy<TrackingDeviceStatusProvider>(),
                Component.For<IEyeTrackingEnabledStateObserver>().ImplementedBy<EyeTrackingEnabledStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IProfilesStateObserver>().ImplementedBy<ProfilesStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IProfileNameStateObserver>().ImplementedBy<ProfileNameStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<ICurrentProfileTrackedEyesObserver>().ImplementedBy<CurrentProfileTrackedEyesObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEyeTrackingDeviceStatusObserver>().ImplementedBy<EyeTrackingDeviceStatusObserver>().LifestyleSingleton().IsFallback(),
                Component.For<FocusedInteractorStateObserver>(),
                Component.For<ActiveConfigurationToolsStateObserver>(),
                Component.For<IEyetrackingConfigurationStatusObserver>().ImplementedBy<EyetrackingConfigurationStatusObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEyeTrackerIntegrationTypeStateObserver>().ImplementedBy<EyeTrackerIntegrationTypeStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEyetrackerPlatformStateObserver>().ImplementedBy<EyetrackerPlatformStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEyetrackerSubPlatformStateObserver>().ImplementedBy<EyetrackerSubPlatformStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEyetrackerSerialNumberStateObserver>().ImplementedBy<EyetrackerSerialNumberStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEyeTrackerInfoGenerationObserver>().ImplementedBy<EyeTrackerInfoGenerationObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IGazeTrackingCapabilityEnabledObserver>().ImplementedBy<GazeTrackingCapabilityEnabledObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IGazeTrackingCapabilityAvailabilityObserver>().ImplementedBy<GazeTrackingCapabilityAvailabilityObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IUrlStateObserver>().ImplementedBy<UrlStateObserver>().LifestyleSingleton().IsFallback(),
                Component.For<IEnrollmentStatusChangedObserver>().ImplementedBy<EnrollmentStatusChangedObserver>().LifestyleSingleton().IsFallback()
            );
        }

        /// <summary>
        /// These stream helpers are not marked as fallback, and Windsor prefers the first
        /// non-fallback component for a service. A later registration for one of these services
        /// therefore does not displace them the way it would displace a fallback.
        /// </summary>
        void RegisterStreamHelpers(IWindsorContainer container)
        {
            container.Register(
                Component.For<IFixationProvider>().ImplementedBy<FixationProvider>(),
                Component.For<IGazeManager>().ImplementedBy<GazeProvider>(),
                Component.For<IEyePositionProvider>().ImplementedBy<EyePositionProvider>(),
                Component.For<IPrivacyPresenceStreamSelector>().ImplementedBy<PresenceStreamSelector>(),
                Component.For<IDefaultPresenceStreamSelector>().ImplementedBy<DefaultPresenceStreamSelector>(),
                Component.For<IPresenceAggregatorFactory>().ImplementedBy<PresenceAggregatorFactory>()
            );
        }
    }
}
