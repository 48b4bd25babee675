/*
 * Same helper shape for the GetMaskData hook. HookWrapper only forwards the handler and the
 * inherited pointer-based SetHook to HookWrapperBase's constructor.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class GetMaskDataHookHelper : GetMaskDataHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<GetMaskDataHookNative.HookHandler>
        {
            public HookWrapper(GetMaskDataHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
