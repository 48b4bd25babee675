using Tobii.Interaction;

namespace Tobii.EyeX.Diagnostics
{
    public static class EngineStateObserverExtensions
    {
        /// <summary>
        /// The observer's current value, or the default while it has none or it is invalid.
        /// </summary>
        public static T GetStateValueOrDefault<T>(this IEngineStateObserver<T> stateObserver, T defaultValue = default(T))
        {
            return stateObserver?.CurrentValue == null || !stateObserver.CurrentValue.IsValid
                ? defaultValue
                : stateObserver.CurrentValue.Value;
        }
    }
}
