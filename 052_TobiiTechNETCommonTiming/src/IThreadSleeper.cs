/*
 * Blocks the calling thread for a delay; ThreadSleeper implements it with timers.
 */
using System;

namespace Tobii.Tech.NETCommon.Timing
{
#pragma warning disable 1591
	public interface IThreadSleeper
	{
		void Wait(TimeSpan delay);
	}
#pragma warning restore 1591
}
