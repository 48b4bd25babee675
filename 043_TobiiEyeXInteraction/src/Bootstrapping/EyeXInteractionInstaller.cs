/*
 * Registers the event recorder service in the Windsor container, then runs each feature module's
 * installer so the modules can later be resolved during startup.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Castle.Windsor.Installer;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Device;
using Tobii.EyeX.Interaction.Modules.AmbientLightLevelLogger;
using Tobii.EyeX.Interaction.Modules.BatterySaver;
using Tobii.EyeX.Interaction.Modules.FoveatedPrivacy;
using Tobii.EyeX.Interaction.Modules.KeyboardLight;
using Tobii.EyeX.Interaction.Modules.NotificationArea.Bootstrapping;
using Tobii.EyeX.Interaction.Modules.Pointers;
using Tobii.EyeX.Interaction.Modules.Presence;
using Tobii.EyeX.Interaction.Modules.ScreenTime;
using Tobii.EyeX.Interaction.Modules.VCam;
using Tobii.EyeX.Interaction.Modules.WindowsCore;
using Tobii.Tech.NETCommon.Processes;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public class EyeXInteractionInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // EventRecorderService is registered by its concrete type, which is the type
            // FeatureBootstrapper resolves it by.
            container.Register(
                Component.For<EventRecorderService>()
            );
            RegisterModules(container);
        }

        /// <summary>
        /// Each module installs its own components, and the installers run in the listed order. A
        /// module must be installed here before FeatureBootstrapper can resolve it.
        /// </summary>
        private void RegisterModules(IWindsorContainer container)
        {
            container.Install(new BatterySaverInstaller());
            container.Install(new PointersInstaller());
            container.Install(new WindowsCoreInstaller());
            container.Install(new PresenceInstaller());
            container.Install(new ScreenTimeInstaller());
            container.Install(new KeyboardLightInstaller());
            container.Install(new NotificationAreaIconInstaller());
            container.Install(new VirtualCameraInstaller());
            container.Install(new AmbientLightLevelLoggerInstaller());
            container.Install(new FoveatedPrivacyInstaller());
        }
    }
}
