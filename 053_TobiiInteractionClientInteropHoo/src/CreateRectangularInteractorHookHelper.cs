/*
 * Wraps a CreateRectangularInteractorHook handler in a HookWrapper. Each SetHook call builds a new
 * wrapper, and the helper keeps no reference to the wrapper it returns.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class CreateRectangularInteractorHookHelper : CreateRectangularInteractorHook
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
