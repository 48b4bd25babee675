/*
 * Declares the cdecl delegate for the FaceIdEnrollmentAsync hook in the global-namespace partial
 * base class. It also adds a helper that pairs such a delegate with the inherited pointer-based
 * SetHook for HookWrapperBase.
 */
using System;
using System.Runtime.InteropServices;

public partial class FaceIdEnrollmentAsyncHookNative
{
    /// <summary>
    /// Native code calls this handler with cdecl. All three arguments stay raw pointers, and the
    /// int result returns to the native caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int HookHandler(IntPtr contextHandle, IntPtr callback, IntPtr userParam);
}

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class FaceIdEnrollmentAsyncHookHelper : FaceIdEnrollmentAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<FaceIdEnrollmentAsyncHookNative.HookHandler>
        {
            public HookWrapper(FaceIdEnrollmentAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
