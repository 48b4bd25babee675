/*
 * Handle-free buffer signature: buffer pointer, size by reference, ResultCode returned.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    internal delegate ResultCode GetBufferDelegate(IntPtr bufferPtr, ref int bufferSize);
}
