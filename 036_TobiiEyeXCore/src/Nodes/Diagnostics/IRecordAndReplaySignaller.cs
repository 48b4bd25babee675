using System;

namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    /// <summary>
    /// Tells the nodes when recording and replay of eye data run, and when the replay is stepped or
    /// rewound.
    /// </summary>
    public interface IRecordAndReplaySignaller
    {
        /// <summary>
        /// The current recording flag first, then every change.
        /// </summary>
        IObservable<bool> IsRecording { get; }

        /// <summary>
        /// The current replay flag first, then every change.
        /// </summary>
        IObservable<bool> IsReplaying { get; }

        event Action StartReplay;

        event Action StopReplay;

        event Action StepForwardReplay;

        /// <summary>
        /// Carries the point (ms) the replay is rewound to.
        /// </summary>
        event Action<double> RewindReplayMs;
    }
}
