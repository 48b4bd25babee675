using System;

namespace Tobii.Configuration.Common.Utils
{
	/// <summary>
	/// Helper methods to handle <see cref="IDisposable"/> objects.
	/// </summary>
	public static class DisposeHelper
	{
		/// <summary>
		/// Disposes and resets the specified <paramref name="disposable"/> object to default value.
		/// This method does nothing if the <paramref name="disposable"/> is already null.
		/// </summary>
		/// <typeparam name="T">The disposable type.</typeparam>
		/// <param name="disposable">The disposable object. May be null, in which case
		/// this method does nothing.</param>
		public static void DisposeAndReset<T>( ref T disposable ) where T : class, IDisposable
		{
			if( disposable != default( T ) )
			{
				disposable.Dispose();
				// Clearing the caller's reference makes a second call do nothing, so the object is
				// not disposed twice through this helper. If Dispose throws, the reference is
				// kept.
				disposable = default( T );
			}
		}

		/// <summary>
		/// Tries to dispose the specified object, if it's disposable (implementes the <see cref="IDisposable"/> interface).
		/// </summary>
		/// <param name="obj">The object to dispose.</param>
		/// <returns>True if the object could be disposed, false otherwise.</returns>
		public static bool TryDispose(object obj)
		{
			// A null obj also yields null here, so TryDispose(null) returns false.
			var disposable = obj as IDisposable;

			if (disposable == null)
			{
				return false;
			}

			disposable.Dispose();

			return true;
		}
	}
}
