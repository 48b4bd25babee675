namespace Tobii.Interaction
{
	using System;
	using Tobii.Interaction.Client;
	using Tobii.Interaction.Framework;
	using Tobii.Interaction.Model;

	/// <summary>
	/// A class used to observe the specific state on the eye tracker engine.
	/// </summary>
	/// <typeparam name="T">Type of the observed state value.</typeparam>
	public class EngineStateObserver<T> : IEngineStateObserver<T>
	{
		private readonly IContext _context;

		private readonly string _statePath;

		private int _ticket;

		private bool _disposing;

		private bool _disposed;

		private bool _waitingForStateChangeAfterConnect;

		/// <summary>
		/// Gets a value indicating whether this <see cref="EngineStateObserver{T}"/> is disposed.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
		/// </value>
		public bool IsDisposed => _disposed || _disposing;

		/// <summary>
		/// Initializes a new instance of the <see cref="EngineStateObserver{T}"/> class.
		///
		/// To receive events when values change,
		/// either subscribe to the Changed event or use the WhenChanged method.
		/// </summary>
		/// <param name="context">A context object, provided by the agent.</param>
		/// <param name="statePath">The name of the state to observe.</param>
		public EngineStateObserver(IContext context, string statePath)
		{
			_context = context;
			_statePath = statePath;

			// The handler is registered before the connection check so a change arriving during
			// construction is not lost.
			_ticket = _context.RegisterStateChangedHandler(_statePath, OnStateChanged);
			_context.ConnectionStateChanged += OnConnectionStateChanged;
			// If already connected, no ConnectionStateChanged will fire, so the initial value must
			// be requested now.
			if (IsConnected(_context.ConnectionState))
			{
				OnConnected();
			}
		}

		/// <summary>
		/// Disposes this instance.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			// Set before unregistering so IsDisposed is already true while teardown runs.
			_disposing = true;

			_context.ConnectionStateChanged -= OnConnectionStateChanged;

			// A zero ticket means the handler was already unregistered; this keeps a second pass
			// from unregistering twice.
			if (_ticket != 0)
			{
				_context.UnregisterStateChangedHandler(_ticket);
				_ticket = 0;
			}

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Marks this instance as disposed.
		/// </summary>
		/// <param name="disposing"><c>true</c> when called from <see cref="Dispose()"/>.</param>
		protected virtual void Dispose(bool disposing)
		{
			_disposed = true;
		}

		/// <summary>
		/// Occurs when the value of the observed state is changed.
		///
		/// The state value is guaranteed to be different from the previous one.
		///
		/// The values received in this event may have been received from the eye
		/// tracker engine, in which case the value was valid at the time it was
		/// received from the engine.
		/// </summary>
		public event EventHandler<EngineStateValue<T>> Changed;

		  /// <summary>
		/// Gets the current value of the observed state.
		/// </summary>
		/// <value>
		/// The current value.
		/// </value>
		public EngineStateValue<T> CurrentValue { get; private set; }

		/// <summary>
		/// Perform the standard default extraction of a value from the
		/// given state bag, according to the state path.
		/// </summary>
		/// <returns>
		/// The extracted value, or invalid if the state bag does not
		/// contain the requested state value.
		/// </returns>
		/// <param name='stateBag'>
		/// The state bag from which the value should be extracted.
		/// </param>
		/// <param name='statePath'>
		/// The state path for which the value is to be extracted.
		/// </param>
		public static EngineStateValue<T> ExtractValueDefault(
			StateBag stateBag,
			string statePath)
		{
			T value;

			if (stateBag.TryGetStateValue(statePath, out value))
			{
				return new EngineStateValue<T>(value);
			}

			return EngineStateValue<T>.Invalid;
		}

		/// <summary>
		/// A convenience method for subscribing a callback to the
		/// observer's Changed event.
		/// </summary>
		public void WhenChanged(Action<EngineStateValue<T>> callback)
		{
			Changed += (s, e) => callback(e);
		}

		/// <summary>
		/// Extracts the new value from a state bag.
		///
		/// Derived observers for custom state types should override
		/// this function to provide custom extraction of the state.
		///
		/// If not overloaded, this reverts to ExtractValueDefault
		/// and simply extracts the value at state path.
		/// </summary>
		/// <param name='stateBag'>
		/// State bag.
		/// </param>
		protected virtual EngineStateValue<T> ExtractValue(StateBag stateBag)
		{
			return ExtractValueDefault(stateBag, _statePath);
		}

		private void OnConnected()
		{
			// Marks that the next state result, from either the explicit fetch or a pushed change,
			// seeds the value after connecting.
			_waitingForStateChangeAfterConnect = true;
			_context.GetStateAsync(_statePath, OnGetStateAsyncDone);
		}

		private static bool IsConnected(ConnectionState connectionState)
		{
			return connectionState == ConnectionState.Connected;
		}

		private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
		{
			if (IsConnected(e.State))
			{
				OnConnected();
			}
			else
			{
				// On disconnect the value becomes invalid and Changed fires even if it was already
				// invalid, since this path skips the equality check.
				CurrentValue = EngineStateValue<T>.Invalid;
				RaiseChanged();
			}
		}

		private void OnGetStateAsyncDone(IAsyncData data)
		{
			// A pushed state change may already have arrived and cleared the flag; the slower
			// fetch result is then dropped so it cannot overwrite newer data.
			if (!_waitingForStateChangeAfterConnect)
			{
				return;
			}

			OnStateChanged(data);
		}

		private void OnStateChanged(IAsyncData data)
		{
			_waitingForStateChangeAfterConnect = false;

			using (data)
			{
				ResultCode resultCode;
				// Failed results leave CurrentValue untouched and raise nothing.
				if (!data.TryGetResultCode(out resultCode) || resultCode != ResultCode.Success)
				{
					return;
				}

				using (var stateBag = data.GetDataAs<StateBag>())
				{
					var value = ExtractValue(stateBag);
					// Equality is by validity and value, so Changed only fires on a real change,
					// as its documentation promises.
					if (value.Equals(CurrentValue))
					{
						// Nothing changed since last time, no need to do anything!
						return;
					}

					CurrentValue = value;
					RaiseChanged();
				}
			}
		}

		/// <summary>
		/// Raises the changed event.
		/// </summary>
		private void RaiseChanged()
		{
			// Copying the delegate keeps a handler removed on another thread from causing a null
			// call.
			var changed = Changed;
			if (changed != null)
			{
				changed(this, CurrentValue);
			}
		}
	}
}
