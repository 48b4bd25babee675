using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Provides an interface to a timer due to a switch in temporal sources.
/// </summary>
/// <remarks>
/// If the timer and/or its input parameters change their interfaces this class corresponds closely to <see
/// cref="Timer"/> class.
/// </remarks>
public interface ITimerFactory
	{
	/// <inheritdoc cref="Timer(TimerCallback)"/>
	ITimer Create(TimerCallback callback);

	/// <inheritdoc cref="Timer(TimerCallback,Object,Int32,Int32)"/>
	ITimer Create(TimerCallback callback, object state, int dueTime, int period);

	/// <inheritdoc cref="Timer(TimerCallback,Object,TimeSpan,TimeSpan)"/>
	ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period);

	/// <summary>
	/// Gets the source of time.
	/// </summary>
	ITimeProvider TimeProvider { get; }
	}
}
