using System;
using System.Runtime.Serialization;
using System.Threading;

#pragma warning disable 0693 // Type parameter has the same name as type in outer context.

namespace Tobii.Configuration.Common.Utils
{
	/// <summary>
	/// Implements the Dispose pattern.
	/// </summary>
	[DataContract(Namespace = "", Name = "DisposableBase", IsReference = true)]
	public abstract class DisposableBase : IDisposable
	{
		/// <summary>
		/// Disposed flag: 1 when disposed, otherwise 0.
		/// </summary>
		private int _isDisposed;

		/// <summary>
		/// Initializes a new instance of the <see cref="DisposableBase"/> class.
		/// </summary>
		protected DisposableBase()
		{
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="DisposableBase"/> is reclaimed by garbage collection.
		/// </summary>
		~DisposableBase()
		{
			// Do not re-create Dispose clean-up code here.
			// Calling Dispose(false) is optimal in terms of
			// readability and maintainability.
			Dispose(isDisposingManagedResources: false);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is disposed.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is disposed; otherwise, <c>false</c> .
		/// </value>
		public bool IsDisposed
		{
			get { return _isDisposed == 1; }
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting
		/// unmanaged resources.
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		public void Dispose()
		{
			Dispose(isDisposingManagedResources: true);
			// Reached only if cleanup did not throw. Once suppressed, the finalizer no longer runs
			// for this instance.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="isDisposingManagedResources">
		/// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release
		/// only unmanaged resources.
		/// </param>
		protected virtual void Dispose(bool isDisposingManagedResources)
		{
			// Atomically flips the flag from 0 to 1, so only the first caller runs cleanup. A
			// repeated or concurrent Dispose, or the finalizer afterwards, returns here.
			if (Interlocked.CompareExchange( ref _isDisposed, 1, 0) == 1)
			{
				return;
			}

			// On the finalizer path this is false: other managed objects may already be finalized,
			// so only native cleanup runs.
			if (isDisposingManagedResources)
			{
				// Dispose managed resources.
				DisposeManagedResources();
			}

			// Dispose native resources.
			DisposeNativeResources();
		}

		/// <summary>
		/// Performs clean-up of managed resources.
		/// </summary>
		protected virtual void DisposeManagedResources() { }

		/// <summary>
		/// Performs clean-up of native resources.
		/// WARNING: will be executed from finalizer on another thread than construction and main!
		/// </summary>
		protected virtual void DisposeNativeResources() { }
	}
}
