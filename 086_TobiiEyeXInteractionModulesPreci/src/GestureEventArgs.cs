/*
 * Event arguments that tell a handler which gesture type was raised.
 */
namespace Tobii.EyeX.Interaction.Modules.PrecisionTouchpad
{
    using System;
    using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

    public class GestureEventArgs : EventArgs
    {
        public GestureType Gesture { get; set; }
    }
}
