using System;
using System.Threading;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Provides an interface to a timer due to a switch in temporal sources.
/// </summary>
/// <remarks>
/// If the timer changes its interface this class corresponds closely to the <see
/// cref="Timer"/> class.
/// </remarks>
public interface ITimer : IDisposable
{
	/// <inheritdoc cref="Timer.Change(int,int)"/>
	bool Change(int dueTime, int period);

	/// <inheritdoc cref="Timer.Change(TimeSpan,TimeSpan)"/>
	bool Change(TimeSpan dueTime, TimeSpan period);

	/// <inheritdoc cref="Timer.Dispose(System.Threading.WaitHandle)"/>
	bool Dispose(WaitHandle notifyObject);
}
}
