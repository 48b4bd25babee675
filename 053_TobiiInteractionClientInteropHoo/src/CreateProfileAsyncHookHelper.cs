using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same pattern as the other hook helpers, here for creating a profile asynchronously.
    /// </summary>
    public class CreateProfileAsyncHookHelper : CreateProfileAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<CreateProfileAsyncHookNative.HookHandler>
        {
            public HookWrapper(CreateProfileAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
