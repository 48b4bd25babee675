/*
 * Subscribes to one engine state path for the object's lifetime and republishes each successful
 * change as a typed EngineStateValue through the Changed event. The constructor registers
 * OnStateChanged and keeps the returned ticket, which Dispose uses to unregister. Subclasses can
 * override ExtractValue to parse the StateBag their own way.
 */
using System;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class EngineEventObserver<T> : IDisposable
	{
		private readonly IContext _context;
		private readonly string _statePath;

		public bool IsDisposed => _disposed || _disposing;

		public EngineEventObserver(IContext context, string statePath)
		{
			_context = context;
			_statePath = statePath;
			// Registration happens in the constructor, so changes can arrive before any Changed
			// subscriber exists; those are dropped by the null-conditional invoke.
			_ticket = _context.RegisterStateChangedHandler(_statePath, OnStateChanged);
		}

		public event EventHandler<EngineStateValue<T>> Changed;

		public static EngineStateValue<T> ExtractValueDefault(StateBag stateBag, string statePath)
		{
			if (stateBag.TryGetStateValue<T>(statePath, out var result))
			{
				return new EngineStateValue<T>(result);
			}

			return EngineStateValue<T>.Invalid;
		}

		public void Dispose()
		{
			if (IsDisposed)
			{
				return;
			}

			_disposing = true;
			// Zero is treated as no registration, and clearing the ticket after unregistering
			// stops a later check from unregistering again.
			if (_ticket != 0)
			{
				_context.UnregisterStateChangedHandler(_ticket);
				_ticket = 0;
			}

			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			_disposed = true;
		}

		public void WhenChanged(Action<EngineStateValue<T>> callback)
		{
			// The callback is wrapped in a new lambda, so it cannot be removed later with -= on
			// Changed.
			Changed += (s, e) =>
			{
				callback(e);
			};
		}

		protected virtual EngineStateValue<T> ExtractValue(StateBag stateBag)
		{
			return ExtractValueDefault(stateBag, _statePath);
		}

		private int _ticket;

		private bool _disposing;
		private bool _disposed;

		private void OnStateChanged(IAsyncData data)
		{
			using (data)
			{
				// A notification without a result code, or with a failed one, raises no event, but
				// the using block still disposes the data.
				if (!data.TryGetResultCode(out var resultCode))
				{
					return;
				}

				if (resultCode != ResultCode.Success)
				{
					return;
				}

				using (var stateBag = data.GetDataAs<StateBag>())
				{
					var value = ExtractValue(stateBag);
					Changed?.Invoke(this, value);
				}
			}
		}
	}
}
