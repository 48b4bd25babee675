using System;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction.FrameworkSupport
{
    /// <summary>
    /// Decodes an activatable event behavior and forwards an activation or a focus change to
    /// whichever callback is set; either may be null.
    /// </summary>
    public class ActivatableEventHelper
    {
        private readonly BehaviorCallback _activatedCallback;
        private readonly ActivationFocusChangedCallback _activationFocusChangedCallback;

        public ActivatableEventHelper(BehaviorCallback activatedCallback = null, ActivationFocusChangedCallback activationFocusChangedCallback = null)
        {
            _activatedCallback = activatedCallback;
            _activationFocusChangedCallback = activationFocusChangedCallback;
        }

        public void HandleEvent(string interactorId, Model.IBehavior behavior)
        {
            ActivatableEventType eventType;
            if (!behavior.TryGetActivatableEventType(out eventType))
            {
                return;
            }

            switch (eventType)
            {
                case ActivatableEventType.Activated:
                    _activatedCallback?.Invoke(interactorId);
                    break;
                case ActivatableEventType.ActivationFocusChanged:
                    ActivationFocusChangedEventParams focusParams;
                    if (!behavior.TryGetActivationFocusChangedEventParams(out focusParams))
                    {
                        return;
                    }
                    _activationFocusChangedCallback?.Invoke(interactorId, focusParams.HasTentativeActivationFocus != 0, focusParams.HasActivationFocus != 0);
                    break;
            }
        }
    }
}
