/*
 * Signature that fills a caller buffer through a handle; size passes by reference, ResultCode
 * returns.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    internal delegate ResultCode GetBufferDataPInvokeDelegate(HandleWrapper handle, IntPtr bufferPtr, ref int bufferSize);
}
