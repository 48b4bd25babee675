/*
 * Moves the mouse cursor to a given position and marks the mouse as concealed while that hover
 * lasts, then restores the cursor. It registers itself with the conceal manager as an
 * IConcealMouse source, and Start and Stop must be paired so that registration and the conceal
 * flag are undone together.
 */
using System;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
	public class MouseHoverInjector : Tobii.EyeX.Interaction.Core.Input.Mouse.IConcealMouse
    {
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly ICursorConcealManager _cursorConcealManager;

        public MouseHoverInjector(ICursorConcealManager cursorConcealManager, ICursorPositionManager cursorPositionManager)
        {
            _cursorPositionManager = cursorPositionManager;
            _cursorConcealManager = cursorConcealManager;
        }

        public event EventHandler ConcealMouseChanged;

        public string Name
        {
            get { return "Mouse hover"; }
        }

        private bool _concealMouse;
        /// <summary>
        /// The setter raises ConcealMouseChanged only when the value actually changes, so repeated
        /// Start or Stop calls fire no extra events.
        /// </summary>
        public bool ConcealMouse
        {
            get
            {
                return _concealMouse;
            }
            protected set
            {
                if (value != _concealMouse)
                {
                    _concealMouse = value;
                    ConcealMouseChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Registration comes before the flag is set, so the change event fires while this source
        /// is registered; the cursor is moved afterwards.
        /// </summary>
        public void Start(Vector2 position)
        {
            _cursorConcealManager.Register(this);
            ConcealMouse = true;
            _cursorPositionManager.MoveTo(position);
        }

        /// <summary>
        /// Undoes Start in reverse order: the cursor is restored first, and the source is
        /// unregistered last, after the flag has been cleared.
        /// </summary>
        public void Stop()
        {
            _cursorPositionManager.Restore();
            ConcealMouse = false;
            _cursorConcealManager.Unregister(this);
        }
	}
}
