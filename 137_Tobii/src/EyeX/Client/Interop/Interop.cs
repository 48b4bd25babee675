/*
 * Declares delegate types that native code can call back into, all using the C calling convention.
 * Most take an IntPtr userParam alongside their own arguments. CreateThreadCallback and
 * ScheduleJobCallback also receive another of these delegate types together with the parameter it
 * takes.
 */
using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Client.Interop
{
    /// <summary>
    /// Cdecl makes the generated thunk match a caller that cleans the stack itself; a mismatch with
    /// the native side corrupts the stack on each call. An instance passed to native code must stay
    /// referenced from managed code for as long as native code may call it, or the garbage
    /// collector can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AllocatorFunction(int length);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AsyncDataCallback(IntPtr hAsyncData, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectionStateChangedCallback(ConnectionState state, IntPtr userParam);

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
    /// The job arrives as a PerformJobFunction together with the jobParam it takes, and userParam
    /// comes last as in the other callbacks.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ScheduleJobCallback(PerformJobFunction performJob, IntPtr jobParam, IntPtr userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ThreadWorkerFunction(IntPtr threadWorkerParam);
}
