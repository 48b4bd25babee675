using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Derives from FaceIdEnrollmentAsyncHookNative, so it uses that handler type and that native
    /// setter.
    /// </summary>
    public class ClearFaceIdEnrollmentAsyncHookHelper : FaceIdEnrollmentAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<FaceIdEnrollmentAsyncHookNative.HookHandler>
        {
            public HookWrapper(FaceIdEnrollmentAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
