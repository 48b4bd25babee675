/*
 * Invisible rectangular interactor that runs a caller-supplied action when the engine reports
 * activation. The constructor adds an activatable behavior and routes Activatable behavior events
 * to OnActivationEvent, which reads the event type from the behavior's data.
 */
namespace Tobii.EyeX.Interaction.Core.Interactors
{
    using System;

    using Tobii.Tech.NETCommon.Mathematics;
    using Tobii.EyeX.Common.PropertyBag;
    using Tobii.EyeX.Framework;
    using Tobii.EyeX.Foundation;

    public class ActivatableInteractor : InvisibleInteractor
    {
        private readonly Action _onActivatedCallback;

        public ActivatableInteractor(IntPtr rootWindowHandle, string parentId, Rectangle bounds, Action onActivatedCallback)
            : base(rootWindowHandle, parentId, bounds, 0)
        {
            _onActivatedCallback = onActivatedCallback;

            // Create behavior.
            ActualBehaviors.Add(ActivatableBehavior.Create(false, false));

            // Create event handler behavior.
            SetEventBehaviorHandler(BehaviorType.Activatable, OnActivationEvent);
        }

        /// <summary>
        /// Only ActivatableEventType.Activate invokes the callback; any other type falls through
        /// the switch and is ignored, and a null callback makes Activate a no-op.
        /// </summary>
        private void OnActivationEvent(IBehavior behavior)
        {
            var data = behavior.Data;

            var activatableEventType = data.GetValue<ActivatableEventType>("ActivatableEventType");
            switch (activatableEventType)
            {
                case ActivatableEventType.Activate:
                    if (_onActivatedCallback != null)
                    {
                        _onActivatedCallback();
                    }
                    return;
            }
        }

    }
}
