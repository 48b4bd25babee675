using Tobii.Interaction;

namespace Tobii.Configuration.InteractionEngine.Extensions
{
    public static class EngineStateValueExtensions
    {
        /// <summary>
        /// Retrieves the <see cref="IEngineStateObserver{T}.CurrentValue"/> of an observer.
        /// Returns the specified default value if the current value is null or not valid using <see cref="EngineStateValue{T}.IsValid"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="observer"></param>
        /// <returns></returns>
        public static T GetValueOrDefault<T>(this IEngineStateObserver<T> observer)
        {
            // Uses the default of T, so for value types a missing state cannot be told apart from
            // a real default value.
            return GetValueOrDefault(observer, default);
        }

        /// <summary>
        /// Retrieves the <see cref="IEngineStateObserver{T}.CurrentValue"/> of an observer.
        /// Returns the specified default value if the current value is null or not valid using <see cref="EngineStateValue{T}.IsValid"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="observer"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValueOrDefault<T>(this IEngineStateObserver<T> observer, T defaultValue)
        {
            // A null or invalid current value both give the default; Value is read only when
            // IsValid is true.
            if (observer.CurrentValue == null || !observer.CurrentValue.IsValid)
            {
                return defaultValue;
            }

            return observer.CurrentValue.Value;
        }

        /// <summary>
        /// Check if <see cref="IEngineStateObserver{T}.CurrentValue"/>is not null or not valid using <see cref="EngineStateValue{T}.IsValid"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="observer"></param>
        /// <returns></returns>
        public static bool CurrentValueIsValid<T>(this IEngineStateObserver<T> observer)
        {
            return observer.CurrentValue != null && observer.CurrentValue.IsValid;
        }

        /// <summary>
        /// Retrieves the <see cref="EngineStateValue{T}.Value"/> of a interaction engine state.
        /// Returns the specified default value if the state is null or not valid using <see cref="EngineStateValue{T}.IsValid"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T GetValueOrDefault<T>(this EngineStateValue<T> value)
        {
            return GetValueOrDefault(value, default);
        }

        /// <summary>
        /// Retrieves the <see cref="EngineStateValue{T}.Value"/> of a interaction engine state.
        /// Returns the specified default value if the state is null or not valid using <see cref="EngineStateValue{T}.IsValid"/>.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetValueOrDefault<T>(this EngineStateValue<T> value, T defaultValue)
        {
            // A null value is accepted here, so this can be called directly on a missing state.
            if (value == null || !value.IsValid)
            {
                return defaultValue;
            }

            return value.Value;
        }
    }
}
