using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Xunit;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Tests
{
    public class TouchpadBehaviorControllerTests
    {
        private class Device : ITouchpadDevice
        {
            public event EventHandler IsRunningChanged { add { } remove { } }
            public bool IsRunning => true;
            public bool Connected => true;
            public bool TouchPadSupportsMultiFinger => true;
            public bool IsScrollDirectionReversed => false;
            public void ConnectAny() { }
            public bool IsPoorQualityTouchpad() => false;
            public Task Run() => Task.CompletedTask;
            public Task Halt() => Task.CompletedTask;
            public void Dispose() { }
        }

        private class Service : ITouchpadService
        {
            public ITouchpadDevice Device { get; } = new Device();
            public ITouchpadEvents Events => null;
        }

        private class StateMachine : ITouchPadStateMachine
        {
            public event EventHandler<TouchPadStateChangedEventArgs> StateChanged;
            public TouchPadStateBase State => null;
            public void Change(TouchPadStateBase state) => StateChanged?.Invoke(this, new TouchPadStateChangedEventArgs(null, state, 0));
        }

        /// <summary>Two-finger behaviour on.</summary>
        private class Validator : ITwoFingerBehaviorValidator
        {
            public Win32Point InjectionPoint => default(Win32Point);
            public bool InjectionPointIsGaze => true;
            public IntPtr WindowHandle => IntPtr.Zero;
            public Rectangle WindowBounds => Rectangle.Empty;
            public string WindowProcessName => null;
            public Vector2 LastFixation => Vector2.Zero;
            public void ValidateFor(TwoFingerBehavior twoFingerBehavior) { }
            public bool BehaviorEnabled(TwoFingerBehavior twoFingerBehavior) => true;
            public bool MultiFingerEnabled() => true;
        }

        private class Behaviors : ITouchPadBehaviorFactory, ICursorConcealManager
        {
            public T Create<T>() => default(T);
            public void Release(ITouchPadBehavior touchPadState) { }
            public bool IsHidden => false;
            public void Register(IConcealMouse client) { }
            public void Unregister(IConcealMouse client) { }
        }

        /// <summary>Timers that never fire by themselves; counts the ones still pending.</summary>
        private class Timers : ITimerFactory
        {
            public int Pending;
            public ITimeProvider TimeProvider => null;

            private class Timer : ITimer
            {
                private readonly Timers _owner;
                public Timer(Timers owner) { _owner = owner; _owner.Pending++; }
                public bool Change(int dueTime, int period) => true;
                public bool Change(TimeSpan dueTime, TimeSpan period) => true;
                public bool Dispose(WaitHandle notifyObject) { Dispose(); return true; }
                public void Dispose() => _owner.Pending--;
            }

            public ITimer Create(TimerCallback callback) => new Timer(this);
            public ITimer Create(TimerCallback callback, object state, int dueTime, int period) => new Timer(this);
            public ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period) => new Timer(this);
        }

        [Fact]
        public void HaltingTheControllerCancelsAPendingActivation()
        {
            var machine = new StateMachine();
            var timers = new Timers();
            var behaviors = new Behaviors();
            var controller = new TouchpadBehaviorController(null, new Service(), machine, new OneFingerBehaviorActivator(),
                new TwoFingerBehaviorActivator(null, behaviors, new Validator(), behaviors), new ThreeFingerBehaviorActivator(), timers, null);
            controller.Run().Wait();

            // One finger lands; with two-finger behaviour on, its activation waits for a second finger.
            machine.Change(new OneFingerDownState(null, new Timestamper()));
            Assert.Equal(1, timers.Pending);
            // Halting ends by halting the current behaviour through Dispatcher.Invoke(Action), which Mono lacks.
            Record.Exception(() => controller.Halt().Wait());

            Assert.Equal(0, timers.Pending);
        }
    }
}
