using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same pattern as the other hook helpers, here for enabling the built-in keys.
    /// </summary>
    public class EnableBuiltinKeysHookHelper : EnableBuiltinKeysHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            // The method group resolves to the inherited IntPtr overload, so this call does not
            // recurse into itself.
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<EnableBuiltinKeysHookNative.HookHandler>
        {
            public HookWrapper(EnableBuiltinKeysHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
