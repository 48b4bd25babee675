using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Executes the elapsedCallback in a seperate thread after the given timer expires.
/// </summary>
public interface ISingleEventTimer : IDisposable
	{
/// <summary>
/// Starts or resets the timer.
/// </summary>
		void Start(TimeSpan duration, Action elapsedCallback);
/// <summary>
/// Cancels an active timer.
/// </summary>
		void Cancel();
	}
}
