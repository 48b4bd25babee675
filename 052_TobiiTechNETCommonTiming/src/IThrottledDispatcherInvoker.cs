/*
 * Adds a settable WPF Dispatcher to IThrottledInvoker; ThrottledDispatcherInvoker runs its actions
 * on that dispatcher.
 */
using System.Windows.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
	public interface IThrottledDispatcherInvoker : IThrottledInvoker
	{
		Dispatcher Dispatcher { get; set; }
	}
}
#pragma warning restore 1591
