using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same pattern as the other hook helpers, here for clearing the face enrollment
    /// asynchronously.
    /// </summary>
    public class ClearFaceIdEnrollmentAsyncHookHelper : ClearFaceIdEnrollmentAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<ClearFaceIdEnrollmentAsyncHookNative.HookHandler>
        {
            public HookWrapper(ClearFaceIdEnrollmentAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
