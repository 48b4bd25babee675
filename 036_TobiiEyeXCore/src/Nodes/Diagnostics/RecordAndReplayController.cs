using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    /// <summary>
    /// Keeps the recording and replay flags and raises the replay signals for the commands it is
    /// given (the internal debug actions).
    /// </summary>
    public class RecordAndReplayController : IRecordAndReplayManager
    {
        private readonly BehaviorSubject<bool> _isRecording = new BehaviorSubject<bool>(false);
        private readonly BehaviorSubject<bool> _isReplaying = new BehaviorSubject<bool>(false);

        public IObservable<bool> IsRecording => _isRecording.DistinctUntilChanged();

        public IObservable<bool> IsReplaying => _isReplaying.DistinctUntilChanged();

        public event Action StartReplay;
        public event Action StopReplay;
        public event Action StepForwardReplay;
        public event Action<double> RewindReplayMs;

        public void SignalStartRecording()
        {
            _isRecording.OnNext(true);
        }

        public void SignalStopRecording()
        {
            _isRecording.OnNext(false);
        }

        public void SignalStartReplay()
        {
            _isReplaying.OnNext(true);
            StartReplay?.Invoke();
        }

        public void SignalStopReplay()
        {
            _isReplaying.OnNext(false);
            StopReplay?.Invoke();
        }

        public void SignalStepForwardReplay()
        {
            StepForwardReplay?.Invoke();
        }

        public void SignalRewindReplay(double time)
        {
            RewindReplayMs?.Invoke(time);
        }
    }
}
