/*
 * Source of BlurChanged notifications that carry the new blur state.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IBlurManager
    {
        event EventHandler<BlurChangeEventArgs> BlurChanged;
    }
}
