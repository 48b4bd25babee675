/*
 * Registers the Windows core module's components with a Castle Windsor container: the module
 * itself, the feature and worker pairs for Alt+Tab, desktop and snap assist, their agents, the
 * process agent managers and their init parameters, a highlight display and a kernel helper.
 * Windsor then resolves the module, whose constructor takes three features and two of these
 * managers.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.Windsor;

using Tobii.EyeX.Interaction.Foundation.Bootstrapping;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Desktop;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab;
using Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.SnapAssist;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
	public class WindowsCoreInstaller : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
		{
            // The module's constructor is internal, which Windsor's default activator does not
            // use, so a custom activator is set for it.
            container.Register(
                Component.For<WindowsCoreModule>()
                    .Activator<NonPublicComponentActivator>()
            );

            #region Alt+Tab
            container.Register(Component.For<AltTabFeature>());
            container.Register(Component.For<AltTabWorker>());
            #endregion

            #region Desktop
            container.Register(Component.For<DesktopFeature>());
            container.Register(Component.For<DesktopWorker>());
            #endregion

            #region Task Switch Worker Agents
            container.Register(Component.For<AltTabAgent>());
            container.Register(Component.For<SnapAssistAgent>());
            #endregion

            #region Snap Assist
            container.Register(Component.For<SnapAssistFeature>());
            container.Register(Component.For<SnapAssistWorker>());
            #endregion

            container.Register(Component.For<ProcessAgentManager.InitParams>());

            container.Register(Component.For<ShellExperienceHostProcessAgentManager>());
            container.Register(Component.For<MainExplorerProcessAgentManager>());

            container.Register(Component.For<StarProcessAgentManager>());

            // Consumers ask for the interface, and Windsor supplies this implementation.
            container.Register(Component.For<IWindowsCoreHighlightDisplay>().ImplementedBy<WindowsCoreHighlightDisplay>());
            // Windsor's default lifestyle is already singleton, so this only states it explicitly.
            container.Register(Component.For<Kernel32Ext>().LifestyleSingleton());
        }
	}
}
