/*
 * Interfaces a client implements to take over logging, scheduling and threading: a log sink with
 * its targets, a scheduling mode, and thread operations keyed by int ids.
 */
namespace Tobii.EyeX.Client
{
    public interface ILoggingModel
    {
        LogTarget Targets { get; }

        void Write(LogLevel level, string scope, string message);
    }

    public interface ISchedulingModel
    {
        SchedulingMode Mode { get; }
    }

    public interface IThreadingModel
    {
        int CreateThread(ThreadWorker worker);
        int GetCurrentThreadId();
        bool JoinThread(int threadId);
        bool DeleteThread(int threadId);
    }
}
