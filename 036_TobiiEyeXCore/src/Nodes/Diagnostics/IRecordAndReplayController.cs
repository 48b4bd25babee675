/*
 * Signals to start or stop recording and replay, step a replay forward, and rewind it to a time.
 */
namespace Tobii.EyeX.Core.Nodes.Diagnostics
{
    public interface IRecordAndReplayController
    {
        void SignalStartRecording();

        void SignalStopRecording();

        void SignalStartReplay();

        void SignalStopReplay();

        void SignalStepForwardReplay();

        void SignalRewindReplay(double time);
    }
}
