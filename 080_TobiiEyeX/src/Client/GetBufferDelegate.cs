/*
 * Buffer query that takes a raw pointer and a size passed by reference, returning a ResultCode.
 */
namespace Tobii.EyeX.Client
{
    using Tobii.EyeX.Framework;

    internal delegate ResultCode GetBufferDelegate(nint bufferPtr, ref int bufferSize);
}
