/*
 * Managed contracts for pluggable logging, scheduling and threading models; their members parallel
 * the callback fields of the LoggingModel, SchedulingModel and ThreadingModel structs.
 */
using Tobii.Interaction.Client.Interop;

namespace Tobii.Interaction.Client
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
