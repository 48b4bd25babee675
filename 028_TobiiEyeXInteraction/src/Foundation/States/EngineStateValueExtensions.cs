/*
 * Reads a value from an observer or an EngineStateValue, falling back to a default when the value
 * is null or marked invalid; the overloads without a default use default(T).
 */
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public static class EngineStateValueExtensions
	{
		public static T GetValueOrDefault<T>(this IEngineStateObserver<T> observer)
		{
			return observer.GetValueOrDefault(default(T));
		}

		public static T GetValueOrDefault<T>(this IEngineStateObserver<T> observer, T defaultValue)
		{
			// A missing current value and an invalid one give the same fallback.
			if (observer.CurrentValue == null || !observer.CurrentValue.IsValid)
			{
				return defaultValue;
			}

			return observer.CurrentValue.Value;
		}

		public static T GetValueOrDefault<T>(this EngineStateValue<T> value)
		{
			return value.GetValueOrDefault(default(T));
		}

		public static T GetValueOrDefault<T>(this EngineStateValue<T> value, T defaultValue)
		{
			if (value == null || !value.IsValid)
			{
				return defaultValue;
			}

			return value.Value;
		}
	}
}
