/*
 * Wraps a CreateInteractorHook handler. SetHook passes the handler along with its own SetHook
 * method group, which converts to Func<IntPtr, IntPtr> and so binds to an inherited IntPtr
 * overload.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class CreateInteractorHookHelper : CreateInteractorHook
    {
        public class HookWrapper : HookWrapperBase<HookHandler>
        {
            public HookWrapper(HookHandler hook, Func<IntPtr, IntPtr> setHook)
                : base(hook, setHook)
            {
            }
        }

        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }
    }
}
