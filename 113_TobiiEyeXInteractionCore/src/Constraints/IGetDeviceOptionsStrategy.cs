/*
 * Supplies the current device options and raises an event when they change, so callers know to
 * query again.
 */
using System;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface IGetDeviceOptionsStrategy
    {
        event EventHandler DeviceOptionsChanged;
        DeviceOptions GetDeviceOptions();
    }
}
