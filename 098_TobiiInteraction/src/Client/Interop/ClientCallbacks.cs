/*
 * Delegate types for functions that native code calls back into; the Cdecl attribute fixes the
 * calling convention of the function pointer each delegate marshals to. Ten of the thirteen take
 * an IntPtr userParam last, while AllocatorFunction, PerformJobFunction and ThreadWorkerFunction
 * take only their own argument.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.Interaction.Client.Interop
{
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AllocatorFunction(int length);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AsyncDataCallback(IntPtr hAsyncData, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectionStateChangedCallback(ConnectionState state, IntPtr userParam);

    /// <summary>
    /// CreateThread receives a worker delegate plus an IntPtr of the same type as the worker's own
    /// parameter, and returns an int, the type that JoinThread and DeleteThread take as threadId.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int CreateThreadCallback(ThreadWorkerFunction worker, IntPtr threadWorkerParam, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DeleteThreadCallback(int threadId, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int GetCurrentThreadIdCallback(IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InvalidArgumentCallback(string functionName, string parameterName, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int JoinThreadCallback(int threadId, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogCallback(LogLevel level, string scope, string message, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PerformJobFunction(IntPtr jobParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReleaseCallback(IntPtr userParam);

    /// <summary>
    /// A scheduled job is a PerformJobFunction paired with its jobParam, the one argument that
    /// function accepts.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ScheduleJobCallback(PerformJobFunction performJob, IntPtr jobParam, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ThreadWorkerFunction(IntPtr threadWorkerParam);
}
