/*
 * Handle-bound buffer query; EyeXUtils closes over the handle to adapt it to GetBufferDelegate.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    internal delegate ResultCode GetBufferDataPInvokeDelegate(HandleWrapper handle, nint bufferPtr, ref int bufferSize);
}
