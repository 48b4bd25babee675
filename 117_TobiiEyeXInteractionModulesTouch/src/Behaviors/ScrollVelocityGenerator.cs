/*
 * Turns small touchpad deltas into a scroll velocity and streams it from a background thread. Feed
 * smooths each delta, maps it through a steep curve scaled by the user's velocity multiplier, and
 * blends the result into a shared velocity under a lock. Start launches a loop that raises Start,
 * then every 50 ms raises Continue with the current velocity and decays it by the inertia factor.
 * The loop raises Stop once it is stopped, or once feeding is no longer expected and the velocity
 * has died out. VelocityUpdate handlers therefore run on the loop's thread.
 */
using System;
using System.Threading;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using IUserSettings = Tobii.EyeX.Interaction.Settings.Configuration.IUserSettings;
using static Tobii.EyeX.Interaction.Settings.Framework.SettingsRootExtensions;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public class ScrollVelocityGenerator
    {
        public enum ScrollDirective
        {
            Start,
            Continue,
            Stop
        }

        private readonly int _frameSleepMs;

        private Thread _backgroundThread;
        private bool _continue;
        /// <summary>
        /// Feed writes it and the loop thread decays it, both under _velocityLock.
        /// </summary>
        private Vector2 _velocity = new Vector2();
        private readonly object _velocityLock = new object();
        /// <summary>
        /// Memory of the delta smoothing; Stop clears it so the next run starts from zero.
        /// </summary>
        private Vector2 _lastTouchpadDelta = new Vector2();

        private double _velocityMultiplier;
        private double _inertia;

        /// <summary>
        /// Starts with an empty handler, so raising it needs no subscriber.
        /// </summary>
        public event EventHandler<Tuple<ScrollDirective, Vector2>> VelocityUpdate = (s, e) => { };

        public ScrollVelocityGenerator(IUserSettings settings)
        {
            _frameSleepMs = 50;

            // Settings are cached in fields and refreshed through change callbacks; calling both
            // once below gives them their starting values.
            Action onVelocityUpdated = () => _velocityMultiplier = settings.Touchpad.GazeScroll.VelocityMultiplier;
            Action onInertiaUpdated = () => _inertia = settings.Touchpad.GazeScroll.Inertia;

            settings.RegisterForChangeOf(x => x.Touchpad.GazeScroll.VelocityMultiplier, onVelocityUpdated);
            settings.RegisterForChangeOf(x => x.Touchpad.GazeScroll.Inertia, onInertiaUpdated);
            
            onVelocityUpdated();
            onInertiaUpdated();
        }

        public ScrollDirective CurrentStatus { get; private set; }
        /// <summary>
        /// While true, the loop keeps running even with no velocity, waiting for more Feed calls.
        /// </summary>
        public bool ExpectFeed { get; set; }

        public void Start()
        {
            // Stop joins any running loop, so the previous loop has finished before the new one
            // starts.
            Stop();
            _continue = true;
            _backgroundThread = new Thread(RunLoop);
            _backgroundThread.Start();
            _backgroundThread.IsBackground = true;
        }

        public void Stop()
        {
            _continue = false;
            if (_backgroundThread != null)
            {
                _backgroundThread.Join();
                _backgroundThread = null;
            }

            _lastTouchpadDelta = Vector2.Zero;
        }

        public void Feed(Vector2 touchpadDelta, double horisontalVerticalRatio)
        {
            var xAbs = Math.Abs(touchpadDelta.X);
            var yAbs = Math.Abs(touchpadDelta.Y);
            // If either component is above 0.1, the whole sample is dropped rather than clamped.
            if (xAbs > 0.1 || yAbs > 0.1)
            {
                this.LogDebug($"Ignoring large delta (scroll): {xAbs:0.000}x{yAbs:0.000}");
                return;
            }

            // Exponential smoothing that gives the new delta a weight of 0.19.
            var smoothDelta = Smooth(touchpadDelta, ref _lastTouchpadDelta, 0.19);
            // The cast truncates the curve output before the aspect ratio is applied, so the
            // horizontal value can keep a fraction while the vertical value cannot.
            var horisontalDelta = (int)CalculateScrollDelta(smoothDelta.X) * horisontalVerticalRatio;
            var verticalDelta = (int)(CalculateScrollDelta(smoothDelta.Y));

            lock (_velocityLock)
            {
                _velocity = Smooth(new Vector2(horisontalDelta, verticalDelta), ref _velocity, 0.4);
            }
        }

        private void RunLoop()
        {
            OnScrollUpdate(ScrollDirective.Start, _velocity);
            Thread.Sleep(_frameSleepMs);

            // The loop ends when Stop clears _continue, or when ExpectFeed is false and the
            // velocity falls below the HasVelocity threshold. Each pass decays the velocity, for
            // example inertia 0.8 takes 100 to 80 and then to 64.
            for (var hasVelocity = HasVelocity(); _continue && (ExpectFeed || hasVelocity); hasVelocity = HasVelocity())
            {
                if (hasVelocity)
                {
                    Vector2 current;
                    lock (_velocityLock)
                    {
                        current = _velocity;
                        _velocity *= _inertia;
                    }
                    OnScrollUpdate(ScrollDirective.Continue, current);
                }

                Thread.Sleep(_frameSleepMs);
            }

            OnScrollUpdate(ScrollDirective.Stop, Vector2.Zero);
        }

        /// <summary>
        /// Updates memory in place and returns it: weight 0.4, value 100 and memory 50 give 70.
        /// </summary>
        private static Vector2 Smooth(Vector2 value, ref Vector2 memory, double weightRatio = 1)
        {
            memory = weightRatio * value + (1.0 - weightRatio) * memory;
            return memory;
        }

        /// <summary>
        /// Computes sign(d)·(1000^(|d|+1) − 1000)·multiplier. The result is zero at zero and grows
        /// steeply: d = 0.05 gives about 413 and d = 0.1 about 995 before the multiplier.
        /// </summary>
        private double CalculateScrollDelta(double deltaValue)
        {
            var tempDelta = Math.Abs(deltaValue) + 1;
            var temp = Math.Pow(1000,tempDelta);
            
            var retVal = Math.Sign(deltaValue) * temp;
            return ((retVal - Math.Sign(retVal) * 1000) * _velocityMultiplier);
        }

        /// <summary>
        /// Truncation means a component must reach 2 in magnitude to count, so 1.9 on both axes
        /// reads as no velocity.
        /// </summary>
        private bool HasVelocity()
        {
            lock (_velocityLock)
            {
                return (int)Math.Abs(_velocity.X) > 1 ||
                       (int)Math.Abs(_velocity.Y) > 1;
            }
        }

        private void OnScrollUpdate(ScrollDirective directive, Vector2 velocity)
        {
            // CurrentStatus is set before handlers run, so they see the directive being raised.
            CurrentStatus = directive;
            VelocityUpdate?.Invoke(this, new Tuple<ScrollDirective, Vector2>(directive, velocity));
        }

        
    }
}
