using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same pattern as the other hook helpers, here for deleting a profile asynchronously.
    /// </summary>
    public class DeleteProfileAsyncHookHelper : DeleteProfileAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<DeleteProfileAsyncHookNative.HookHandler>
        {
            public HookWrapper(DeleteProfileAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
