/*
 * Blocks the caller until a ThrottledInvoker built on the given timer factory fires after the
 * delay and sets an auto-reset event. With a virtual timer factory, the wait ends only when
 * virtual time is advanced past the delay.
 */
using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
public class ThreadSleeper : IThreadSleeper
{
/// <remarks>
/// Threadsafe
/// </remarks>
/// <inheritdoc />
public ThreadSleeper(ITimerFactory timerFactory)
{
_timerFactory = timerFactory;
}
/// <inheritdoc />
public void Wait(TimeSpan delay)
{
using (var waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset))
using (var throttledInvoker = new ThrottledInvoker(_timerFactory))
{
throttledInvoker.Trigger(() => waitHandle.Set(), delay);
waitHandle.WaitOne();
}
}

private readonly ITimerFactory _timerFactory;
}
#pragma warning restore 1591
}
