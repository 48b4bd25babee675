/*
 * Wraps a GetCommandData handler. SetHook creates a HookWrapper whose constructor forwards the
 * handler and the inherited SetHook(IntPtr) to HookWrapperBase unchanged.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class GetCommandDataHookHelper : GetCommandDataHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<GetCommandDataHookNative.HookHandler>
        {
            public HookWrapper(GetCommandDataHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
