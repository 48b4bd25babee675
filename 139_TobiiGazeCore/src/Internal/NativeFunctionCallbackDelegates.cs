/*
 * Defines the unmanaged callback signature that delivers presence data plus an opaque user-data
 * pointer.
 */
using System;
using System.Runtime.InteropServices;
using static Tobii.Gaze.Core.Internal.ExtendedDataTypes;

namespace Tobii.Gaze.Core.Internal
{
    /// <summary>
    /// Cdecl must match how native code invokes this callback, or the stack unbalances.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void InternalPresenceDataListener(InternalPresenceData presenceData, IntPtr userData);
}
