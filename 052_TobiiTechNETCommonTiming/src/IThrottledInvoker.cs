using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// A value that indicates how the timer is triggered when <see
/// cref="IThrottledInvoker.Trigger(System.Action,int,TriggerMethod)"/> is called.
/// </summary>
public enum TriggerMethod
{
/// <summary>
/// Throttles and delays the action until a specified duration without triggering has expired.
/// </summary>
Delay,

/// <summary>
/// Adjusts the due time for the timer but, if no delay is already active², does not permit the action to be delegated for
/// execution more than the initially specified duration³.
/// </summary>
/// <remarks>
/// ²
/// <list type="bullet">
/// <item><description>Once delegated, a new delegation may occur immediately thereafter.</description></item>
/// <item><description>a.k.a.: Don't trigger for elapsed duration, but if somebody has,
///     save their command to current actions to act on when the initial <paramref name="delay"/> has elapsed</description></item>
/// </list>
/// ³
/// <list type="bullet">
/// <item><description>For example, incase <paramref name="delay"/> is 1ms, the action will delegate for
///     execution at most 1ms after it was initially triggered
///     regardless of any excess towards <see cref="IThrottledInvoker.Trigger(System.Action,int,TriggerMethod)"/>.</description></item>
/// </list>
/// </remarks>
IgnoreIfAlreadyTriggered,
}

/// <summary>
/// Throttled invoker is used to delay or stop an action being triggered too often.
/// </summary>
/// <remarks>
/// <para>EG. When the user resizes window too many events are triggered even if there is no need to act on each event.
/// By using <see cref="IThrottledInvoker.Trigger(System.Action,int,TriggerMethod)"/> method it is possible to throttle callbacks and wait until the
/// action can be executed without failing if this method is called too fast.
/// </para>
/// <para>Example code that invokes an action "Act" only once, after the last trigger:
/// <code>
/// var delay = TimeSpan.FromSeconds(1);
///	var timer = new VirtualTimeProvider();
///	
///	var invoker = new ThrottledInvoker(new VirtualTimerFactory(timer));
///
///	invoker.Trigger(toExecute: Act, delay: delay);
///	timer.TickMilliseconds(100);
///	invoker.Trigger(toExecute: Act, delay: delay);
///	timer.TickMilliseconds(600);
///	invoker.Trigger(toExecute: Act, delay: delay);
///	timer.TickSeconds(2);
///
/// void Act()
///{
///   ... do something, but don't do it too often
///	}
/// </code>
/// </para>
/// </remarks>
public interface IThrottledInvoker : IDisposable
{
	/// <summary>
	/// Indicates whether or not the throttled invoker delegate action triggering is currently active, if action 
	/// triggering is delayed or does not get triggered due to <see cref="Reset"/> not having been called, it should
	/// indicate that the invoker <see cref="IsRunning"/>.
	/// </summary>
	bool IsRunning { get; }

	/// <summary>
	/// Try to stop the throttled invokers next delegate action triggering, has no effect if the delegate has already been running.
	/// </summary>
	/// <returns>True if the delegate triggering was active otherwise false.</returns>
	bool TryStop();

	/// <summary>
	/// Delay the triggering of an action by a specified amount of time.
	/// </summary>
	/// <param name="toExecute">Delegate action to execute.</param>
	/// <param name="delay">Number of milliseconds to delay actual triggering of the action delegate.</param>
	/// <param name="method">The method used to trigger the timer</param>
	void Trigger(Action toExecute, int delay, TriggerMethod method = TriggerMethod.Delay);

	/// <inheritdoc cref="Trigger(System.Action,int,Tobii.Tech.NETCommon.Timing.TriggerMethod)"/>
	void Trigger(Action toExecute, TimeSpan delay, TriggerMethod method = TriggerMethod.Delay);

	/// <summary>
	/// Interrupts a pending invokation of the delegate, if any, and resets the throttling state.
	/// </summary>
	/// <remarks>
	/// The next call to <see cref="Trigger(System.Action,int,TriggerMethod)"/> will trigger allow the delegate to be immediately throttled,
	/// regardless of <see cref="IThrottledInvoker.IsRunning"/>.
	/// Has no effect and safe to call after having disposed the throttled invoker.
	/// </remarks>
	void Reset();
}
}
