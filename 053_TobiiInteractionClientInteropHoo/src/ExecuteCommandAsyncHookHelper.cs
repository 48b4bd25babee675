/*
 * Wraps an ExecuteCommandAsync handler. SetHook builds a HookWrapper from the handler and the base
 * class's SetHook, which has the Func<IntPtr, IntPtr> shape, and leaves all further work to
 * HookWrapperBase.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class ExecuteCommandAsyncHookHelper : ExecuteCommandAsyncHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<ExecuteCommandAsyncHookNative.HookHandler>
        {
            public HookWrapper(ExecuteCommandAsyncHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
