using System;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    /// <summary>
    /// Interface for receiving touchpad gestures
    /// </summary>
    public interface ITouchpadEvents
    {
        /// <summary>
        /// Event that occurs when any touchpad button is pressed, for instance a physical left-mouse button
        /// </summary>
        event EventHandler AnyButtonPressed;

        /// <summary>
        /// Event for when a finger tap is registered on the touchpad surface
        /// </summary>
        event EventHandler Tapped;

        /// <summary>
        /// Event for when two fingers are used to tap touchpad surface.
        /// </summary>
        event EventHandler TwoFingerTapped;

        /// <summary>
        /// Event for when three fingers are used to tap touchpad surface
        /// </summary>
        event EventHandler ThreeFingerTapped;

        /// <summary>
        /// Event used for scroll and move actions.
        /// Features a vector representing the delta movement since last time a finger was registered  
        /// </summary>
        event EventHandler<TouchpadMoveEventArgs> Moved;

        /// <summary>
        /// Value representing the aspect ratio of the touchpad,
        /// used to adjust scrolling movements (to avoid diagonals)
        /// </summary>
        double DeviceAspectRatio { get; set; }

        /// <summary>
        /// Put new finger and button states into touchpad
        /// </summary>
        /// <param name="fs">new finger state</param>
        /// <param name="buttonState">new button state</param>
        void UpdateFingerAndButton(SynapticsFingerState fs, SynapticsButtonState buttonState);

        /// <summary>
        /// Raises Moved from a group of fingers rather than from raw finger state.
        /// </summary>
        void RaiseMovedEvent(FingerGroup fingers);
    }
}
