/*
 * Declares the native callback signatures, each marked Cdecl so unmanaged code can invoke the
 * delegate through a function pointer. Most end with an nint userParam for caller-supplied
 * context. Any delegate instance handed to native code must stay referenced from managed code
 * while native code may still call it, because the GC does not see native references.
 */
namespace Tobii.EyeX.Client.Interop
{
    using System.Runtime.InteropServices;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AllocatorFunction(int length);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AsyncDataCallback(nint hAsyncData, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectionStateChangedCallback(ConnectionState state, nint userParam);

    /// <summary>
    /// Receives a nested worker callback together with the argument for it, and answers the native
    /// caller with an int.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int CreateThreadCallback(ThreadWorkerFunction worker, nint threadWorkerParam, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int DeleteThreadCallback(int threadId, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int GetCurrentThreadIdCallback(nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InvalidArgumentCallback(string functionName, string parameterName, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int JoinThreadCallback(int threadId, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void LogCallback(LogLevel level, string scope, string message, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PerformJobFunction(nint jobParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReleaseCallback(nint userParam);

    /// <summary>
    /// Hands over a PerformJobFunction and its jobParam; the job runs when that function is invoked
    /// with jobParam.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ScheduleJobCallback(PerformJobFunction performJob, nint jobParam, nint userParam);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ThreadWorkerFunction(nint threadWorkerParam);
}
