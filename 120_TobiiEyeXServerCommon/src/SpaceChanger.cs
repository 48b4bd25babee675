using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// The ISpaceChanger interface lets you convert points and sizes between the pixel based screen space
    /// and the "world" space (in millimeters).
    /// All x and y values are defined as positions where (0, 0) is the center of the display, positive x is towards
    /// right and positive y is towards the top.
    /// </summary>
    public class SpaceChanger : SpaceChangerBase
    {
        private readonly IStateValueContainer<Rectangle> _screenBoundsState;
        private readonly IStateValueContainer<Size> _displaySizeState;
        /// <summary>
        /// Reads screen bounds in pixels and display size in mm from the state manager.
        /// </summary>
        public SpaceChanger(IStateManager stateManager) : base()
        {
            var stateValueContainerclient = new Framework.States.Helpers.StateValueContainerClient(stateManager);
            var screenBoundsPath = new PropertyPath("eyeTracking.screenBounds");
            var displaySizePath = new PropertyPath("eyeTracking.displaySize");
            _screenBoundsState = stateValueContainerclient.GetContainer<Rectangle>(screenBoundsPath);
            _displaySizeState = stateValueContainerclient.GetContainer<Size>(displaySizePath);

            // A missing container is only logged, so the getters below will throw on first use;
            // when both are missing only screen bounds are reported.
            if (_screenBoundsState == null)
            {
                this.LogError("unable to find state with path: " + screenBoundsPath);
            }
            else if (_displaySizeState == null)
            {
                this.LogError("unable to find state with path: " + displaySizePath);
            }
        }

        protected override Rectangle GetScreenBounds()
        {
            return _screenBoundsState.Value;
        }
        protected override Size GetDisplaySize()
        {
            return _displaySizeState.Value;
        }


    }
}
