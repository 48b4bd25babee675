/*
 * Registers the window-core module, its features, workers and agents, the process agent managers
 * and supporting services with a Castle Windsor container. Components are registered by concrete
 * type, so consumers resolve them by that type. Windsor's default singleton lifestyle applies
 * wherever none is set.
 */
using Castle.Core;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Core.Bootstrapping;
using Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Edge;
using Tobii.EyeX.Interaction.Modules.WindowsCore.DevicesStatisticsRecording;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Taskbar;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.WinTab;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TitleBarButtons;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TraySystemUtils;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    public class WindowsCoreInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // WindowsCoreModule is created through NonPublicComponentActivator instead of
            // Windsor's default activator.
            container.Register(Component.For<WindowsCoreModule>().Activator<NonPublicComponentActivator>());

            // Each feature area adds its feature and, where it has them, its workers and agents,
            // each registered as its own concrete type.
            container.Register(Component.For<TaskbarFeature>());
            container.Register(Component.For<ActionCenterFeature>());
            container.Register(Component.For<ActionCenterAgent>());
            container.Register(Component.For<ActionCenterDismissWorker>());
            container.Register(Component.For<NotificationDismissWorker>());
            container.Register(Component.For<ActionCenterFocusWorker>());
            container.Register(Component.For<NotificationDismissFeature>());
            container.Register(Component.For<AltTabFeature>());
            container.Register(Component.For<AltTabWorker>());
            container.Register(Component.For<DesktopFeature>());
            container.Register(Component.For<DesktopWorker>());
            container.Register(Component.For<AltTabAgent>());
            container.Register(Component.For<WinTabAgent>());
            container.Register(Component.For<SnapAssistAgent>());
            container.Register(Component.For<SnapAssistFeature>());
            container.Register(Component.For<SnapAssistWorker>());
            container.Register(Component.For<WinTabFeature>());
            container.Register(Component.For<WinTabWorker>());
            container.Register(Component.For<TaskbarWorker>());
            container.Register(Component.For<TaskbarAgent>());
            container.Register(Component.For<TitleBarButtonsWorker>());
            container.Register(Component.For<TitleBarButtonsFeature>());
            container.Register(Component.For<TraySystemUtilsWorker>());
            container.Register(Component.For<TraySystemUtilsFeature>());
            container.Register(Component.For<TraySystemUtilsAgent>());
            container.Register(Component.For<EdgeFeature>());
            container.Register(Component.For<EdgeWindowAgent>());
            
            // InitParams is resolved from the container, so each manager below receives it through
            // its constructor; InitParams in turn needs an IProcessManager, an IHost and a
            // ProcessInfoFactory from the container.
            container.Register(Component.For<ProcessAgentManager.InitParams>());
            // Three managers: one for the "ShellExperienceHost" process, one for the main explorer
            // process, and the star agent registered under "*".
            container.Register(Component.For<ShellExperienceHostProcessAgentManager>());
            container.Register(Component.For<MainExplorerProcessAgentManager>());
            container.Register(Component.For<StarProcessAgentManager>());

            // These registrations map interfaces to implementations, so consumers depend only on
            // the interface.
            container.Register(Component.For<IWindowsCoreHighlightDisplay>().ImplementedBy<WindowsCoreHighlightDisplay>());
            // Set explicitly as a singleton, so every consumer shares one Kernel32Ext.
            container.Register(Component.For<Kernel32Ext>().LifestyleSingleton());
            container.Register(Component.For<ITouchpadManager>().ImplementedBy<TouchpadManager>());
            container.Register(Component.For<DeviceStatisticsRecordingFeature>());
        }
    }
}
