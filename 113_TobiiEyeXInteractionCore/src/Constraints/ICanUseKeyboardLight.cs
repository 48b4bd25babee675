/*
 * Checks whether the keyboard light can be used and signals when its availability changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public interface ICanUseKeyboardLight
    {
        event EventHandler KeyboardLightAvailabilityChanged;
        bool Check();
    }
}
