/*
 * Declares a precision touchpad feature that raises gesture events, can be flushed (optionally
 * forced), and sets recognizer mode.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad.Features
{
    public interface IPtpCommunicationFeature
    {
        event EventHandler<GestureEventArgs> GestureDetected;
        void Flush(bool force = false);
        void SetGestureRecognizerMode(bool visibility);
    }
}
