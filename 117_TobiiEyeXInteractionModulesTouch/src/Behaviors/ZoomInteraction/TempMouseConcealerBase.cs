/*
 * Base for objects that ask to hide the mouse cursor. Each instance registers with the conceal
 * manager on construction. Subclasses set ConcealMouse, and ConcealMouseChanged fires only when
 * the value actually changes.
 */
using System;
using Tobii.EyeX.Interaction.Core.Input.Mouse;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.ZoomInteraction
{
    public abstract class TempMouseConcealerBase : IConcealMouse
    {
        public abstract string Name { get; }

        public TempMouseConcealerBase(ICursorConcealManager cursorConcealManager)
        {
            // The manager receives the instance before any derived constructor body has run.
            cursorConcealManager.Register(this);
        }

        private bool _concealMouse;

        public event EventHandler ConcealMouseChanged;

        public bool ConcealMouse
        {
            get
            {
                return _concealMouse;
            }
            protected set
            {
                // Repeated writes of the same value raise no event.
                if (value != _concealMouse)
                {
                    _concealMouse = value;
                    ConcealMouseChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
