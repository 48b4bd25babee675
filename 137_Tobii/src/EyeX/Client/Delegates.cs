/*
 * Declares managed delegate signatures. They cover client hooks for writing a log line and running
 * a thread body, and a completion handler that receives an IAsyncData. They also cover internal
 * readers that fill a caller-supplied pointer, take the size by reference and report a ResultCode.
 */
using System;

namespace Tobii.EyeX.Client
{
    public delegate void LogWriterHandler(LogLevel level, string scope, string message);
    public delegate void ThreadWorker();
}

namespace Tobii.EyeX.Model
{
    public delegate void AsyncDataHandler(IAsyncData asyncData);

    /// <summary>
    /// The PInvoke variants take the target HandleWrapper as their first argument; the other two
    /// have the same shape without it.
    /// </summary>
    internal delegate Framework.ResultCode GetBufferDataPInvokeDelegate(HandleWrapper handle, IntPtr bufferPtr, ref int bufferSize);
    internal delegate Framework.ResultCode GetBufferDelegate(IntPtr bufferPtr, ref int bufferSize);
    internal delegate Framework.ResultCode GetStringDelegate(IntPtr strPtr, ref int bufferSize);
    internal delegate Framework.ResultCode GetStringPInvokeDelegate(HandleWrapper handle, IntPtr strPtr, ref int bufferSize);
}
