/*
 * Wraps a GetEyePositionDataEventParams handler in a HookWrapper. It passes the base class's
 * SetHook overload that takes and returns IntPtr as the Func<IntPtr, IntPtr> that HookWrapperBase
 * expects.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class GetEyePositionDataEventParamsHookHelper : GetEyePositionDataEventParamsHookNative
    {
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }

        public class HookWrapper : HookWrapperBase<GetEyePositionDataEventParamsHookNative.HookHandler>
        {
            public HookWrapper(GetEyePositionDataEventParamsHookNative.HookHandler hook, Func<IntPtr, IntPtr> setHook) : base(hook, setHook) { }
        }
    }
}
