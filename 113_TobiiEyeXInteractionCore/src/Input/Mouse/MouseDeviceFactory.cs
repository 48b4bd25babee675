/*
 * Builds IMouse instances that share the factory's low-level input provider, timestamper and
 * cursor position manager, so every created mouse listens to the same raw input source.
 */
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class MouseDeviceFactory : IMouseFactory
    {
        // Classes that we need to create a mouse instance
        private readonly IMouseLowLevelInputProvider _mouseLowLevelInputProvider;
        private readonly ITimestamper _timestamper;
        private readonly ICursorPositionManager _cursorPositionManager;


        public MouseDeviceFactory(IMouseLowLevelInputProvider mouseLowLevelInputProvider, ITimestamper timestamper,ICursorPositionManager cursorPositionManager)
        {
            _mouseLowLevelInputProvider = mouseLowLevelInputProvider;
            _timestamper = timestamper;
            _cursorPositionManager = cursorPositionManager;
        }

        /// <summary>
        /// Each call returns a new, unregistered device. With no argument, only Raw-sourced input
        /// passes its source filter.
        /// </summary>
        public IMouse Create(EventSourceType eventSourceType = EventSourceType.Raw)
        {
            return new CustomRawInputMouseDevice(eventSourceType, _mouseLowLevelInputProvider, _timestamper, _cursorPositionManager);
        }
    }
}
