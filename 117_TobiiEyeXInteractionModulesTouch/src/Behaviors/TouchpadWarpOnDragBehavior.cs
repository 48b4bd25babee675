using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    /// <summary>
    /// Keeps motion warp running for the length of a touch drag and leaves it running afterwards
    /// only when the user setting enables it.
    /// </summary>
    public class TouchpadWarpOnDragBehavior : RunnableBase
    {
        private readonly TouchDragStateManager _touchDragStateManager;
        private readonly MotionWarpBehavior _motionWarpBehavior;
        private readonly IUserSettings _userSettings;

        public TouchpadWarpOnDragBehavior(TouchDragStateManager touchDragStateManager, MotionWarpBehavior motionWarpBehavior, IUserSettings userSettings)
        {
            _touchDragStateManager = touchDragStateManager;
            _motionWarpBehavior = motionWarpBehavior;
            _userSettings = userSettings;
        }

        protected override Task OnRun()
        {
            _touchDragStateManager.DragStarted += OnDragStarted;
            _touchDragStateManager.DragEnding += OnDragEnding;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchDragStateManager.DragStarted -= OnDragStarted;
            _touchDragStateManager.DragEnding -= OnDragEnding;
            return Task.CompletedTask;
        }

        private void OnDragStarted(object sender, EventArgs e)
        {
            _motionWarpBehavior.AddDraggingUser(this);
            _motionWarpBehavior.Run();
        }

        private void OnDragEnding(object sender, EventArgs e)
        {
            // The dragging user is removed before Halt is decided, so a warp the user has enabled
            // keeps running after the drag.
            _motionWarpBehavior.RemoveDraggingUser(this);

            if (!_userSettings.CursorAcceleration.MotionWarp.Enabled)
            {
                _motionWarpBehavior.Halt();
            }
        }
    }
}
