/*
 * Runs a callback once on Start and then every period on a System.Timers.Timer thread until Stop
 * is called or the deadline passes; a timeout of int.MaxValue means no deadline. AutoReset is off
 * and the handler re-arms the timer after each callback, so timer ticks do not overlap one
 * another.
 */
using System;
using System.Timers;

namespace Tobii.EyeX.EyeTracking
{
    internal class TimerWithTimeout
    {
        readonly Timer _timer;
        readonly Action _timerCallback;
        readonly int _timeout;
        DateTime _endTime;
        volatile bool _stopped;

        public TimerWithTimeout(Action timerCallback, int periodInMs, int timeoutInMs)
        {
            _timerCallback = timerCallback;
            _timeout = timeoutInMs;
            _timer = new Timer();
            _timer.Elapsed += (sender, args) =>
            {
                _timerCallback();
                // Re-arms only while not stopped and the deadline is still ahead, so no further
                // callback runs after the timeout expires.
                if(!_stopped && DateTime.Now.CompareTo(_endTime) < 0) 
                    _timer.Start();
            };
            _timer.AutoReset = false;
            _timer.Interval = periodInMs;
        }

        /// <summary>
        /// Calling Start while the timer is still armed only moves the deadline; the immediate
        /// callback runs only when the timer is idle.
        /// </summary>
        public void Start()
        {
            _stopped = false;
            _endTime = _timeout == int.MaxValue ? DateTime.MaxValue : DateTime.Now.AddMilliseconds(_timeout);
            if (!_timer.Enabled)
            {
                _timerCallback();
                _timer.Start();
            }
        }
        public void Stop()
        {
            _stopped = true;
            _timer.Stop();
        }
    }
}
