/*
 * Registers the overlay player and the WPF services it relies on in an Autofac container, each as
 * one shared instance. Autofac runs Load when this module is added to a ContainerBuilder, so these
 * registrations exist only once the module has been registered and the container built.
 */
using Autofac;
using Briteza.Overlays.Core.Logging;
using Briteza.Overlays.Player.Models;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Overlays.Player.Models.Region;
using Briteza.Overlays.Player.Models.Screen;
using Briteza.Phoenix.Core.Features;
using Briteza.Phoenix.Overlay.Wpf.GazeProvider;
using Briteza.Phoenix.Overlay.Wpf.Keyboard;
using Briteza.Phoenix.Overlay.Wpf.Logger;
using Briteza.Phoenix.Overlay.Wpf.Mouse;
using Briteza.Phoenix.Overlay.Wpf.RegionInteraction;
using Briteza.Phoenix.Overlay.Wpf.ScreenProvider;

namespace Briteza.Phoenix.Overlay.Wpf.DependencyModules
{
    public class OverlayModule : Module
    {
        private readonly IFeatureFlagsRouter _router;

        /// <summary>
        /// The caller passes the router when creating the module, and it is kept in _router for the
        /// module's lifetime.
        /// </summary>
        public OverlayModule(
            IFeatureFlagsRouter router)
        {
            _router = router;
        }
        protected override void Load(ContainerBuilder builder)
        {
            // SingleInstance makes the container create one object on first resolve and hand that
            // same object to every later consumer.
            builder
                .RegisterType<OverlaysPlayer>()
                .As<IOverlaysPlayer>()
                .SingleInstance();
            builder
                .RegisterType<OverlaysLogger>()
                .As<ILog>()
                .SingleInstance();
            builder
                .RegisterType<OverlaysGazeProvider>()
                .As<IOverlaysGazeProvider>()
                .SingleInstance();
            builder
                .RegisterType<OverlaysKeyboard>()
                .As<IOverlaysKeyboard>()
                .SingleInstance();
            builder
                .RegisterType<OverlaysMouse>()
                .As<IOverlaysMouse>()
                .SingleInstance();
            // Both interfaces share this single registration, so resolving either one yields the
            // same object, and the extended interface adds access to its Regions collection.
            builder
                .RegisterType<OverlaysRegionInteraction>()
                .As<IOverlaysRegionInteraction>()
                .As<IExtendedOverlaysRegionInteraction>()
                .SingleInstance();
            builder
                .RegisterType<OverlaysScreenProvider>()
                .As<IOverlaysScreenProvider>()
                .SingleInstance();
                
        }
    }
}
