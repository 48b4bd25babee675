/*
 * Five helpers for interactors and snapshot bounds wrap a HookHandler in a HookWrapper through
 * SetHook, as the other helpers do. Several derive from general bases shared with helpers
 * elsewhere, so those helpers take the same HookHandler type.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    /// <summary>
    /// Derives from HandleIdHook, the same base as AddSnapshotWindowIdHookHelper.
    /// </summary>
    public class RemoveInteractorHookHelper : HandleIdHook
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

    public class GetInteractorsHookHelper : GetHandlesHook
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
    /// Shares CreateBoundsHook with CreateInteractorBoundsHookHelper; only the helper and wrapper
    /// types tell snapshot bounds from interactor bounds.
    /// </summary>
    public class CreateSnapshotBoundsHookHelper : CreateBoundsHook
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
    /// DeleteHandleHook is also the base of RemoveMaskHookHelper and
    /// DeleteInteractorBoundsHookHelper.
    /// </summary>
    public class DeleteSnapshotBoundsHookHelper : DeleteHandleHook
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

    public class CreateGlobalInteractorSnapshotHookHelper : CreateGlobalInteractorSnapshotHook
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
