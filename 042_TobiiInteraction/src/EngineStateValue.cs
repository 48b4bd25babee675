namespace Tobii.Interaction
{
	using System;

	/// <summary>
	/// Represents a value of a specific state on the eye tracker engine.
	/// </summary>
	/// <typeparam name="T">The state type.</typeparam>
	public sealed class EngineStateValue<T> : EventArgs, IEquatable<EngineStateValue<T>>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EngineStateValue{T}" /> class.
		/// </summary>
		/// <param name="value">The state value to wrap.</param>
		public EngineStateValue(T value)
		{
			Value = value;
			IsValid = true;
		}

		private EngineStateValue()
		{
		}

		/// <summary>
		/// Returns an invalid state value.
		/// </summary>
		public static EngineStateValue<T> Invalid => new EngineStateValue<T>();

		/// <summary>
		/// Gets the state value.
		/// </summary>
		/// <value>The state value.</value>
		public T Value { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the state value is valid,
		/// which would happen if the state value was not available.
		/// </summary>
		/// <value>
		/// <c>true</c> if the state value is valid; otherwise, <c>false</c>.
		/// </value>
		public bool IsValid { get; private set; }

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="other">The <see cref="EngineStateValue{T}" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public bool Equals(EngineStateValue<T> other)
		{
			// Invalid values compare equal to each other regardless of Value; valid values compare
			// by Value, with two nulls equal.
			if (other == null)
			{
				return false;
			}

			if (IsValid)
			{
				if (!other.IsValid)
				{
					return false;
				}

				if (Value == null)
				{
					return other.Value == null;
				}

				return Value.Equals(other.Value);
			}

			return !other.IsValid;
		}

		/// <summary>
		/// Determines whether the specified <see cref="object" />, is equal to this instance.
		/// </summary>
		/// <param name="obj">The <see cref="object" /> to compare with this instance.</param>
		/// <returns>
		///   <c>true</c> if the specified <see cref="object" /> is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		public override bool Equals(object obj)
		{
			return Equals(obj as EngineStateValue<T>);
		}

		/// <summary>
		/// Returns a hash code for this instance.
		/// </summary>
		/// <returns>
		/// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.
		/// </returns>
		public override int GetHashCode()
		{
			// Matches Equals: every invalid value and every null value hashes to 0.
			if (!IsValid || Value == null)
			{
				return 0;
			}

			return Value.GetHashCode();
		}

		public override string ToString()
		{
			if (!IsValid)
			{
				return "INVALID";
			}

			return Value == null ? string.Empty : Value.ToString();
		}
	}
}
