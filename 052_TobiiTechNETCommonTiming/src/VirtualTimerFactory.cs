using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// A timer factory that creates timers for the time provided by a <see cref="VirtualTimeProvider"/>.
/// </summary>
public sealed class VirtualTimerFactory : ITimerFactory
{
	/// <summary>
	/// This overload starts virtual time at the current real UTC time, unlike VirtualTimeProvider's
	/// fixed DefaultDateTime.
	/// </summary>
	public VirtualTimerFactory()
		: this(DateTime.UtcNow, TimeZoneInfo.Utc)
	{
	}

	public VirtualTimerFactory(DateTime initialTime, TimeZoneInfo timeZone)
		: this(new VirtualTimeProvider(initialTime, timeZone))
	{
	}

	public VirtualTimerFactory(VirtualTimeProvider provider)
	{
		// All timers from this factory share this provider, so one Tick advances them together.
		// Passing a shared provider ties several factories to one clock.
		VirtualTimeProvider = provider;
	}

	/// <summary>
	/// The virtual time provider used by <see cref="VirtualTimer"/> instances created by this factory.
	/// </summary>
	public VirtualTimeProvider VirtualTimeProvider { get; }

	/// <inheritdoc />
	public ITimeProvider TimeProvider => VirtualTimeProvider;

	/// <inheritdoc />
	public ITimer Create(TimerCallback callback)
	{
		return new VirtualTimer(VirtualTimeProvider, callback);
	}

	/// <inheritdoc />
	public ITimer Create(TimerCallback callback, object state, int dueTime, int period)
	{
		return new VirtualTimer(VirtualTimeProvider, callback, state, dueTime, period);
	}

	/// <inheritdoc />
	public ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
	{
		return new VirtualTimer(VirtualTimeProvider, callback, state, dueTime, period);
	}
}
}
