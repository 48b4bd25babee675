/*
 * Installs a managed handler as the ClearMaskBounds hook. SetHook passes the handler, together
 * with the base class's IntPtr-returning SetHook overload typed as a Func<IntPtr, IntPtr>, to
 * HookWrapperBase.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class ClearMaskBoundsHookHelper : ClearMaskBoundsHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<ClearMaskBoundsHookNative.HookHandler>
        {
            public HookWrapper(ClearMaskBoundsHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
