/*
 * Configures the dependency container for the interaction process; the constructor does all the
 * work after the base container is built with the dispatcher. It registers the agent, creates one
 * shared context, and installs acceleration support. It then adds modules, features, every window
 * type in the module assembly and finally tutorials. Components registered here, such as the
 * client and the touchpad feature, get their constructor arguments from these earlier
 * registrations.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using Castle.MicroKernel.Registration;
using Caliburn.Micro;
using Tobii.EyeX.Acceleration.Bootstrap;
using Tobii.EyeX.Client;
using Tobii.EyeX.Client.Foundation;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Features;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.EyeCorners.Bootstrapping;
using Tobii.EyeX.Interaction.Modules.InputRedirection;
using Tobii.EyeX.Interaction.Modules.KeyboardLight;
using Tobii.EyeX.Interaction.Modules.Pointers;
using Tobii.EyeX.Interaction.Modules.QuickMenu;
using Tobii.EyeX.Interaction.Modules.Taskbar.Bootstrap;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Tutorials.Bootstrap;

namespace Tobii.EyeX.Interaction.Bootstrapping
{
    public class EyeXInteractionContainer : InteractionCoreContainer
    {
        public EyeXInteractionContainer(Dispatcher dispatcher)
            : base(dispatcher)
        {
            // Make Caliburn.Micro aware about our assembly
            AssemblySource.Instance.Add(Assembly.GetAssembly(typeof (QuickMenuModule)));

            // One component serves three service types; with Windsor's default singleton
            // lifestyle, resolving any of them yields the same agent instance.
            Container.Register(
                Component
                    .For<IGlobalInteractorManager, EyeXInteractionAgent,
                        IAgentLocatorManager>()
                    .ImplementedBy<EyeXInteractionAgent>());
            var settings = new AppSettingsPropertyBag();

            // Falls back to false when the setting is missing; the flag is passed straight into
            // the context constructor.
            var fourWindows = settings.GetValueOrDefault("EyeX_4WindowsTrackObjects", false);

            var context = new Context(fourWindows) {Name = "EyeX Interaction Context"};

            // Registered as a ready instance, so every component asking for IContext, including
            // EyeXInteractionClient, receives this one object.
            Container.Register(Component.For<IContext>().Instance(context));
            Container.Register(Component.For<EyeXInteractionClient>());

            Container.Install(new AccelerationInstaller(new[] {typeof (AcceleratorContext)}, new[] {typeof (AcceleratorAgent)}));

            RegisterModules();
            RegisterFeatures();
            RegisterViewModels();
            Container.Install(new TutorialInstaller());
        }

        private void RegisterFeatures()
        {
            Container.Register(Component.For<AppSwitcherTouchPad>());
            Container.Register(Component.For<SpeechManager>());
        }

        private void RegisterModules()
        {
            Container.Install(new CursorAccelerationInstaller());
            Container.Install(new TouchpadInstaller());
            Container.Install(new AppSwitcherInstaller());
            Container.Install(new Modules.Presence.PresenceInstaller());
            Container.Install(new EyeCornerInstaller());
            Container.Install(new TaskbarInstaller());
            Container.Install(new KeyboardLightInstaller());
            Container.Register(Component.For<QuickMenuModule>());
            Container.Register(Component.For<InputRedirectionModule>());
        }

        private void RegisterViewModels()
        {
            // Scans the QuickMenuModule assembly for Window subclasses and exposes each under its
            // interfaces and its own type; the transient lifestyle builds a new window on every
            // resolve.
            Container.Register(
                Classes.FromAssemblyContaining<QuickMenuModule>()
                    .BasedOn<Window>()
                    .WithService.FromInterface()
                    .WithService.Self()
                    .LifestyleTransient());
        }
    }
}
