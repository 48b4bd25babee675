/*
 * Exposes a single event raised with BlurChangeEventArgs when the blur changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public interface IBlurManager
    {
        event EventHandler<BlurChangeEventArgs> BlurChanged;
    }
}
