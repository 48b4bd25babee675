using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same pattern as the other hook helpers, here for deleting a profile.
    /// </summary>
    public class DeleteProfileHookHelper : DeleteProfileHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<DeleteProfileHookNative.HookHandler>
        {
            public HookWrapper(DeleteProfileHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
