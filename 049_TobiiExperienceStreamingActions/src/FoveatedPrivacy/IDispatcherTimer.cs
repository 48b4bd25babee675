/*
 * Abstracts a WPF dispatcher timer: its interval, owning dispatcher, Tick event, and start and
 * stop calls.
 */
using System;
using System.Windows.Threading;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        Dispatcher Dispatcher { get; }

        event EventHandler Tick;
        void Start();
        void Stop();
    }
}
