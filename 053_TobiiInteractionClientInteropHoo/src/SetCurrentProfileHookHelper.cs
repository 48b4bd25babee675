using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Derives from DisableBuiltinKeysHookNative, so it takes that handler type and that native
    /// setter.
    /// </summary>
    public class SetCurrentProfileHookHelper : DisableBuiltinKeysHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<DisableBuiltinKeysHookNative.HookHandler>
        {
            public HookWrapper(DisableBuiltinKeysHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
