/*
 * Common base for blur managers, exposing a single BlurChanged event.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence
{
    using System;

    public interface IBlurManager
    {
        event EventHandler<BlurChangeEventArgs> BlurChanged;
    }
}
