/*
 * Settings for logging, scheduling and threading: log levels ranked from Debug to Error, bitwise
 * log targets, and one struct per model that bundles Cdecl callback delegates with a release
 * callback and an opaque UserParam pointer.
 */
using System;


using Tobii.Interaction.Client.Interop;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.Client
{
    [CLSCompliant(true)]
    public enum LogLevel
    {
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4
    }

    [CLSCompliant(true)]
    [Flags]
    public enum LogTarget
    {
        /// <summary>
        /// None = 0 is the empty set and each other target owns one bit, e.g. Console | File = 9;
        /// Disk shares File's bit.
        /// </summary>
        None = 0,
        Console = 1 << 0,
        Trace = 1 << 1,
        Custom = 1 << 2,
        File = 1 << 3,
        // The name the interaction library (042) uses.
        Disk = File
    }

    public delegate void LogWriterHandler(LogLevel level, string scope, string message);

    [CLSCompliant(true)]
    [Flags]
    public enum SchedulingMode
    {
        Direct = 1,
        UserFrame = 2,
        Custom = 3
    }

    public delegate void ThreadWorker();

    public struct LoggingModel
    {
        public LogTarget Targets;
        public LogCallback Log;
        public ReleaseCallback DeleteModel;
        public IntPtr UserParam;
    }

    public struct SchedulingModel
    {
        public SchedulingMode Mode;
        public ScheduleJobCallback ScheduleJob;
        public ReleaseCallback DeleteModel;
        public IntPtr UserParam;
    }

    /// <summary>
    /// Each callback delegate here takes an IntPtr userParam last, the same type as UserParam.
    /// </summary>
    public struct ThreadingModel
    {
        public CreateThreadCallback CreateThread;
        public GetCurrentThreadIdCallback GetCurrentThreadId;
        public JoinThreadCallback JoinThread;
        public DeleteThreadCallback DeleteThread;
        public ReleaseCallback DeleteModel;
        public IntPtr UserParam;
    }
}
