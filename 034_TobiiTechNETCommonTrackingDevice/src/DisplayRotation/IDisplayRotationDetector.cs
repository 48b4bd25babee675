/*
 * Reports whether the display rotation is currently valid and raises RotationChanged when the
 * rotation changes.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.DisplayRotation
{
    public interface IDisplayRotationDetector
    {
        bool IsDisplayRotationValid { get; }
        event EventHandler<RotationChangedEventArgs> RotationChanged;
    }
}
