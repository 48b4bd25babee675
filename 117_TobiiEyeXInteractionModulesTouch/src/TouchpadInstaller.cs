/*
 * Registers the touchpad module's services, behaviors, activators, state machine and states with a
 * Castle Windsor container. The typed factory facility is added first, because several
 * registrations are factory interfaces that Windsor implements itself. Components with no
 * lifestyle given get Windsor's default singleton lifestyle. The movement aggregator and every
 * touchpad state are transient, so each resolve or factory call builds a new instance.
 */
using Castle.Facilities.TypedFactory;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchClickInteraction;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TouchpadInstaller : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The AsFactory registrations below rely on this facility, so it has to be added
            // before them.
            container.AddFacility<TypedFactoryFacility>();

            container.Register(Component.For<TouchpadModule>());
            container.Register(Component.For<ITouchpadService>().ImplementedBy<TouchpadService>());
            container.Register(Component.For<ITouchpadEvents>().ImplementedBy<TouchpadEvents>());
            container.Register(Component.For<TouchClickBehavior>());
            container.Register(Component.For<SynapticsTouchpadInfoProvider>());
            // No implementation class is given, because the facility generates one that resolves
            // behaviors from the container.
            container.Register(Component.For<ITouchPadBehaviorFactory>().AsFactory<ITouchPadBehaviorFactory>());
            container.Register(Component.For<ITouchpadGazeScrollBehavior>().ImplementedBy<TouchpadGazeScrollBehavior>());
            container.Register(Component.For<ITouchpadPinchBehavior>().ImplementedBy<TouchpadPinchBehavior>());
            // Transient, so each component that depends on IMovementAggregator gets its own
            // instance instead of a shared one.
            container.Register(Component.For<IMovementAggregator>().ImplementedBy<MovementAggregator>().LifestyleTransient());
            container.Register(Component.For<OneFingerBehaviorActivator>());
            container.Register(Component.For<TwoFingerBehaviorActivator>());
            container.Register(Component.For<ThreeFingerBehaviorActivator>());
            container.Register(Component.For<TouchpadBehaviorController>());
            container.Register(Component.For<TouchDragStateManager>());
            container.Register(Component.For<ITwoFingerBehaviorValidator>().ImplementedBy<TwoFingerBehaviorValidator>());
            container.Register(Component.For<IGestureDetector>().ImplementedBy<GestureDetector>());
            container.Register(
                Component.For<IConstraintFactory<SynapticsTouchpadConstraintAttribute>>()
                         .ImplementedBy<SynapticsTouchpadConstraintFactory>()
                );

            RegisterTouchPadStates(container);
        }

        private static void RegisterTouchPadStates(IWindsorContainer container)
        {
            // One registration serves both the interface and the concrete type, so both resolve to
            // the same singleton state machine.
            container.Register(Component.For<ITouchPadStateMachine, TouchPadStateMachine>()
                                        .ImplementedBy<TouchPadStateMachine>());
            // Factory-generated; since the states below are transient, each request for a state
            // yields a new instance, and none is reused between requests.
            container.Register(Component.For<ITouchPadStateFactory>().AsFactory<ITouchPadStateFactory>());
            container.Register(Component.For<AcquiredState>().LifestyleTransient());
            container.Register(Component.For<PristineState>().LifestyleTransient());
            container.Register(Component.For<OneFingerDownState>().LifestyleTransient());
            container.Register(Component.For<OneFingerHeldState>().LifestyleTransient());
            container.Register(Component.For<OneFingerMovingState>().LifestyleTransient());
            container.Register(Component.For<ExhaustedState>().LifestyleTransient());
            container.Register(Component.For<TwoFingerDownState>().LifestyleTransient());
            container.Register(Component.For<TwoFingerMovingState>().LifestyleTransient());
            container.Register(Component.For<ThreeFingerDownState>().LifestyleTransient());
            container.Register(Component.For<ThreeFingerHeldState>().LifestyleTransient());
            container.Register(Component.For<ThreeFingerMovingState>().LifestyleTransient());
            container.Register(Component.For<FourFingerDownState>().LifestyleTransient());
        }
    }
}
