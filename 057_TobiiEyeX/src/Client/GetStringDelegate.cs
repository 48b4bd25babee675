/*
 * Signature for writing a string to a pointer, size by reference, returning ResultCode.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    internal delegate ResultCode GetStringDelegate(IntPtr strPtr, ref int bufferSize);
}
