/*
 * Three helpers for interactor bounds wrap a HookHandler in a HookWrapper through SetHook. Their
 * bases are the general create, delete and get handle hooks that the snapshot and mask helpers
 * also use.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Same base as CreateSnapshotBoundsHookHelper, CreateBoundsHook.
    /// </summary>
    public class CreateInteractorBoundsHookHelper : CreateBoundsHook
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

    public class DeleteInteractorBoundsHookHelper : DeleteHandleHook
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

    /// <summary>
    /// Same base as GetMaskHookHelper, GetHandleHook.
    /// </summary>
    public class GetInteractorBoundsHookHelper : GetHandleHook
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
