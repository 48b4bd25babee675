/*
 * Registers the notification-area module and its icon feature with a Castle Windsor container, and
 * maps four service interfaces to their concrete classes. The module and feature get no explicit
 * lifestyle, so Windsor's default singleton applies. Every interface mapping is marked IsFallback,
 * so another registration for the same service, made elsewhere, takes precedence over these
 * defaults.
 */
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ConfirmationDialog;
using Tobii.EyeX.Interaction.Modules.NotificationArea.ExperienceNotifyIcon;
using Tobii.EyeX.Interaction.Modules.NotificationArea.IconImage;

namespace Tobii.EyeX.Interaction.Modules.NotificationArea.Bootstrapping
{
    public class NotificationAreaIconInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<NotificationAreaModule>()
            );
            container.Register(
                Component.For<NotificationAreaIconFeature>()
            );

            // Singleton lifestyle means the feature and the spinner updater receive one shared
            // icon and one shared icon repository. The spinner's frames and the feature's status
            // icons therefore live in the same cache.
            container.Register(
                Component.For<IExperienceNotifyIcon>()
                    .ImplementedBy<ExperienceNotifyIcon.ExperienceNotifyIcon>()
                    .LifestyleSingleton().IsFallback()
            );

            container.Register(
                Component.For<ISpinnerUpdater>()
                    .ImplementedBy<SpinnerUpdater>()
                    .LifestyleSingleton().IsFallback()
            );

            container.Register(
                Component.For<INotifyIconRepository>()
                    .ImplementedBy<NotifyIconRepository>()
                    .LifestyleSingleton().IsFallback()
            );

            container.Register(
                Component.For<IConfirmationDialogFactory>()
                    .ImplementedBy<ConfirmationDialogFactory>()
                    .LifestyleSingleton().IsFallback()
            );
        }
    }
}
