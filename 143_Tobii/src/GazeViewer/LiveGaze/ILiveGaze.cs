/*
 * Interface for a live gaze trace that can be switched on or off and raises an event on each
 * switch.
 */
namespace Tobii.GazeViewer.LiveGaze
{
    using System;
    using System.ComponentModel;

    public interface ILiveGaze : INotifyPropertyChanged
    {
        event EventHandler TraceEnabled;
        event EventHandler TraceDisabled;

        bool IsTraceEnabled
        {
            get;
            set;
        }
    }
}
