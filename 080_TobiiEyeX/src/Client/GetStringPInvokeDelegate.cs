/*
 * Handle-bound string query; EyeXUtils.GetString closes over the handle to adapt it.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    internal delegate ResultCode GetStringPInvokeDelegate(HandleWrapper handle, System.Text.StringBuilder stringBuilder, ref int bufferSize);
}
