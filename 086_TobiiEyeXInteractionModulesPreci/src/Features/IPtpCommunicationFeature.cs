/*
 * Contract for a feature that raises GestureDetected and exposes Flush, with optional forcing, and
 * SetGestureRecognizerMode.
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
