/*
 * Reads an observer's current value, returning the given default when there is no value yet or the
 * value is marked invalid.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    public static class StateExtensions
    {
        public static T GetStateValueOrDefault<T>(this EngineStateObserver<T> observer, T defaultValue = default(T))
        {
            return observer.CurrentValue != null && observer.CurrentValue.IsValid ? observer.CurrentValue.Value : defaultValue;
        }
    }
}
