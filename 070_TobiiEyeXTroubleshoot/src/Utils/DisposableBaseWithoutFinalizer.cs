using System;
using System.Threading;

namespace Tobii.EyeX.Troubleshoot.Utils
{
	/// <summary>
	/// Disposable object that provides additional disposing functionality.
	/// Approach to disposing unmanaged resources (such as Unmanaged memory) without destructor to free up objects earlier (http://www.codeproject.com/Tips/312532/Disposing-Unmanaged-Resources-in-a-better-way). 
	/// <para>Extend to implement actual disposal.</para>
	/// </summary>
	public class DisposableBaseWithoutFinalizer : IDisposable
	{
		/// <summary>
		/// 0 while live, 1 once disposed; an int so Interlocked can swap it.
		/// </summary>
		private int _isDisposed;

		/// <summary>
		/// Default constructor
		/// </summary>
		protected DisposableBaseWithoutFinalizer()
		{
			_isDisposed = 0;
		}

		/// <summary>
		/// Is Disposed indicator
		/// </summary>
		public bool IsDisposed
		{
			get { return _isDisposed == 1; }
		}

		/// <summary>
		/// Disposes this object once; further calls do nothing.
		/// </summary>
		public void Dispose()
		{
			// The atomic swap lets only one of several concurrent Dispose calls reach the cleanup.
			if (Interlocked.CompareExchange(ref _isDisposed, 1, 0) == 1)
			{
				return;
			}

			// The flag is set first, so IsDisposed is already true during cleanup and stays true
			// if it throws.
			DisposeManagedResources();
		}

		/// <summary>
		/// Dispose managed resources
		/// </summary>
		protected virtual void DisposeManagedResources()
		{
		}

		/// <summary>
		/// Check if the instance is disposed. Throws ObjectDisposedException if it is.
		/// </summary>
		protected virtual void CheckDisposed()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().Name);
			}
		}
	}
}
