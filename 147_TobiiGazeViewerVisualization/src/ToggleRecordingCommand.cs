/*
 * Adapts a data recorder to a WPF command: Execute stops a running recording or starts a new one
 * using the current audio setting, and CanExecute compares that setting with the recorder's state.
 * CanExecuteChanged is forwarded from the recorder's start and stop events.
 */
using System;
using System.Windows.Input;
using Tobii.GazeViewer.Recorder;

namespace Tobii.GazeViewer.Visualization
{
    public class ToggleRecordingCommand : ICommand
    {
        private readonly IDataRecorder _recorder;

        public bool IsAudioRecordingEnabled { get; set; }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // The command subscribes to the recorder when the first listener arrives and
                // unsubscribes when the last one leaves, so without listeners the recorder holds
                // no reference to it.
                if (_canExecuteChanged == null)
                {
                    _recorder.RecordingStarted += RecordingStateChangedHandler;
                    _recorder.RecordingStopped += RecordingStateChangedHandler;
                }
                _canExecuteChanged += value;
            }
            remove
            {
                _canExecuteChanged -= value;
                if (_canExecuteChanged == null)
                {
                    _recorder.RecordingStarted -= RecordingStateChangedHandler;
                    _recorder.RecordingStopped -= RecordingStateChangedHandler;
                }
            }
        }

        private event EventHandler _canExecuteChanged;

        public ToggleRecordingCommand(IDataRecorder recorder)
        {
            _recorder = recorder;
        }

        public void Execute(object parameter)
        {
            if (_recorder.IsRecording)
            {
                _recorder.StopRecording();
            }
            else
            {
                _recorder.StartRecording(IsAudioRecordingEnabled);
            }
        }

        public bool CanExecute(object parameter)
        {
            // Starting is allowed whenever the recorder is idle. While it is recording, the toggle
            // is enabled only if the recorder's audio mode matches IsAudioRecordingEnabled; e.g.
            // setting on with a recording without audio gives false.
            return IsAudioRecordingEnabled ? !_recorder.IsRecording || _recorder.AudioEnabled : !_recorder.IsRecording || !_recorder.AudioEnabled;
        }

        protected virtual void OnCanExecuteChanged()
        {
            EventHandler handler = _canExecuteChanged;

            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void RecordingStateChangedHandler(object sender, EventArgs e)
        {
            OnCanExecuteChanged();
        }
    }
}
