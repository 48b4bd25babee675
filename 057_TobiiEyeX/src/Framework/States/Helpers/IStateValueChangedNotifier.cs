using System;

namespace Tobii.EyeX.Framework.States.Helpers 
{
    /// <summary>
    ///  Interface for exposing change notification for the contained state value.
    /// </summary>
    /// <typeparam name="T">Type of the state value</typeparam>
    public interface IStateValueChangedNotifier<out T>
    {
        /// <summary>
        /// Fires with the new value when the observed state changes.
        /// </summary>
        event Action<T> ObservedStateValueChanged;
    }
}
