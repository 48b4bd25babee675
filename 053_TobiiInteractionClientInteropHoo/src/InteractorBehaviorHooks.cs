/*
 * Ten helpers for interactor behaviors each turn a HookHandler into a HookWrapper bound to their
 * own base hook. The flow is the same in every one. SetHook(HookHandler) constructs the nested
 * wrapper and passes it the handler and the SetHook method group. That group converts to
 * Func<IntPtr, IntPtr> and therefore names an inherited IntPtr overload. No helper stores the
 * handler or the wrapper, so any lifetime or installation state lives in HookWrapperBase or the
 * base hook class.
 */
using System;

namespace Tobii.Interaction.Client.Interop.Hooks
{
    public class CreateInteractorBehaviorHookHelper : CreateInteractorBehaviorHook
    {
        /// <summary>
        /// Each helper nests its own HookWrapper, so CreateInteractorBehaviorHookHelper.HookWrapper
        /// and, for example, CreateGazeAwareBehaviorHookHelper.HookWrapper are different types even
        /// though their bodies match. Code that stores or casts them must name the outer class.
        /// </summary>
        public class HookWrapper : HookWrapperBase<HookHandler>
        {
            public HookWrapper(HookHandler hook, Func<IntPtr, IntPtr> setHook)
                : base(hook, setHook)
            {
            }
        }

        /// <summary>
        /// The handler is passed on as it is. A null handler is not checked here and reaches
        /// HookWrapperBase unchanged.
        /// </summary>
        public HookWrapper SetHook(HookHandler hook)
        {
            return new HookWrapper(hook, SetHook);
        }
    }

    public class RemoveInteractorBehaviorHookHelper : RemoveInteractorBehaviorHook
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

    public class GetInteractorBehaviorHookHelper : GetInteractorBehaviorHook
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
    /// Unlike its neighbours, this helper derives from GetHandlesHook, the same base as
    /// GetInteractorsHookHelper, so both take the same HookHandler type.
    /// </summary>
    public class GetInteractorBehaviorsHookHelper : GetHandlesHook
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

    public class CreateGazeAwareBehaviorHookHelper : CreateGazeAwareBehaviorHook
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

    public class CreateActivatableBehaviorHookHelper : CreateActivatableBehaviorHook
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

    public class CreatePannableBehaviorHookHelper : CreatePannableBehaviorHook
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
    /// The gaze point and fixation data helpers follow the same shape with separate bases. A new
    /// behavior hook would need its own helper class of this form with its own base type.
    /// </summary>
    public class CreateGazePointDataBehaviorHookHelper : CreateGazePointDataBehaviorHook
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

    public class CreateFixationDataBehaviorHookHelper : CreateFixationDataBehaviorHook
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
    /// The last behavior helper, for virtual-window behaviors, follows the same pattern with no
    /// extra members.
    /// </summary>
    public class CreateVirtualWindowBehaviorHookHelper : CreateVirtualWindowBehaviorHook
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
