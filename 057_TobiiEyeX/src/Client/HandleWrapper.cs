/*
 * Owns a native handle through SafeHandle, so ReleaseHandle runs when the wrapper is disposed or
 * finalized. Subclasses free the native object by overriding ReleaseNativeObject, which does
 * nothing here.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Tobii.Interaction.Client;


namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Wrapper for unmanaged objects (handles)
    /// </summary>
    public abstract class HandleWrapper : SafeHandleZeroOrMinusOneIsInvalid
    {
        protected HandleWrapper(IntPtr handle)
            : base(ownsHandle: true)
        {
            SetHandle(handle);
        }

        public IntPtr Handle => handle;

        /// <summary>
        /// Casting to long keeps every bit of a 64-bit pointer before hex formatting.
        /// </summary>
        internal string GetHandleAsHexString()
        {
            // Format nicely (without chopping of)
            return ((long)(IntPtr)Handle).ToString("X");
        }

        protected override bool ReleaseHandle()
        {
            // Swapping in zero atomically means the native object is released at most once for
            // this handle value. Returning true reports success to SafeHandle even after the
            // warning.
            IntPtr objectHandle = Interlocked.Exchange(ref handle, IntPtr.Zero);
            if (objectHandle != IntPtr.Zero)
            {
                ReleaseNativeObject(objectHandle);
            }
            else
            {
                Interop.EyeX.WriteLogMessage(
                    LogLevel.Warning,
                    nameof(HandleWrapper),
                    string.Format("Detected null handle when releasing a handle of type {0}", GetType()));
            }

            return true;
        }

        protected virtual void ReleaseNativeObject(IntPtr handle)
        {
        }

        public static SafeHandle EmptyIfNull(SafeHandle handle)
        {
            return handle ?? TempHandle.Empty();
        }
    }
}
