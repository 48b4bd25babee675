using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same pattern as the other hook helpers, here for setting the current profile.
    /// </summary>
    public class SetCurrentProfileHookHelper : SetCurrentProfileHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<SetCurrentProfileHookNative.HookHandler>
        {
            public HookWrapper(SetCurrentProfileHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
