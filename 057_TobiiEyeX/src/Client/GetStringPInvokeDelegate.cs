/*
 * Handle-taking form of the string signature: handle, pointer, size by reference, ResultCode.
 */
using System;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Client
{
    internal delegate ResultCode GetStringPInvokeDelegate(HandleWrapper handle, IntPtr strPtr, ref int bufferSize);
}
