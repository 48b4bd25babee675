/*
 * A device contract layered on an acquireable touchpad. It adds paired on/off switches for gesture
 * acquisition, the driver's own two-finger tap action, gesture recognition and buttons, and a
 * read-only integer driver version.
 */
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ISynapticsTouchpadDevice : IAcquireableTouchpadDevice
    {
        void TurnAcquireGesturesOff();
        void TurnAcquireGesturesOn();
        int TouchPadDriverVersion { get; }
        void TurnOffOriginalTwoFingerTapAction();
        void TurnOnOriginalTwoFingerTapAction();
        void TurnOnGestureRecognition();
        void TurnOffGestureRecognition();
        void TurnOnButtons();
        void TurnOffButtons();
    }
}
