/*
 * Contract for a receiver that is given each new mouse move sample.
 */
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public interface IMouseMoveTarget
    {
        void NewMouseMove(MouseMoveData mouseMoveData);
    }
}
