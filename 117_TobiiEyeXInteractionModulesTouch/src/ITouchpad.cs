/*
 * Exposes a touchpad as a runnable, disposable event source: events report taps and movement,
 * while the other members manage connection, acquirers and whether the device's own two-finger tap
 * action stays enabled.
 */
using System;
using Tobii.EyeX.Interaction.Core;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public interface ITouchpad : IDisposable, IRunnable, IKnowIfRunning
    {
        event EventHandler Tapped;
        event EventHandler TwoFingerTapped;
        event EventHandler ThreeFingerTapped;
        event EventHandler<TouchpadMoveEventArgs> Moved; 

        int[] Debug();

        bool HasSubscribers { get; }
        void ConnectAny();
        void RegisterAcquirer(IAcquireTouchPad touchPadAcquirer);

        void TurnOffOriginalTwoFingerTapAction();
        void TurnOnOriginalTwoFingerTapAction();
    }
}
