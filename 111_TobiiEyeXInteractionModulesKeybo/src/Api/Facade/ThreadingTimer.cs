/*
 * Adapts System.Timers.Timer to ITimer. Each Elapsed is re-raised as Tick with this wrapper as
 * sender. Interval converts between TimeSpan and the timer's milliseconds, while IsEnabled, start
 * and stop pass straight through.
 */
using System;
using System.Timers;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight.Api.Facade
{
    public class ThreadingTimer : ITimer
    {
        private readonly Timer _wrappedTimer;

        public ThreadingTimer()
        {
            _wrappedTimer = new Timer();
            _wrappedTimer.Elapsed += _wrappedTimer_Elapsed;
        }

        /// <summary>
        /// Elapsed fires on a thread-pool thread, so Tick handlers run off the caller's thread and
        /// can overlap if a handler outlasts the interval.
        /// </summary>
        private void _wrappedTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Tick?.Invoke(this, new EventArgs());
        }

        public event EventHandler Tick;

        public TimeSpan Interval
        {
            get { return TimeSpan.FromMilliseconds(_wrappedTimer.Interval); }
            set { _wrappedTimer.Interval = value.TotalMilliseconds; }
        }

        public bool IsEnabled
        {
            get { return _wrappedTimer.Enabled; }
            set { _wrappedTimer.Enabled = value; }
        }

        public void StartTimer()
        {
            _wrappedTimer.Start();
        }

        public void StopTimer()
        {
            _wrappedTimer.Stop();
        }
    }
}
