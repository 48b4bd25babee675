using System;

namespace Tobii.Tech.NETCommon.Timing
{
/// <summary>
/// Wrapper around the Win32 OS Clock function.
/// </summary>
#pragma warning disable 1591
	public class Win32OSClockSource : IOSClockSource
{
	private readonly bool _isHighResolution;
	private readonly long _frequency;

	public Win32OSClockSource()
	{
		var result = Kernel32Clock.QueryPerformanceFrequency(out _frequency);
		// A nonzero result means a performance counter is available.
		_isHighResolution = (result != 0);

		if ((_frequency == 1000) || (!_isHighResolution))
		{
			// we fall back to environment.ticks at this point due to either the frequency being 1000 ticks
			// per second (millisecond accuracy) or as a defensive measure fallback if the high resolution clock query fails
			_isHighResolution = false;
			_frequency = 1000;
		}
	}

	public bool IsHighResolutionClockSource => _isHighResolution;

	public long Frequency => _frequency;

	public long TickCount
	{
		get
		{
			if (_isHighResolution)
			{
				var ticks = (long)0;
				if (Kernel32Clock.QueryPerformanceCounter(out ticks) > 0)
				{
					return ticks;
				}
			}

			// Fallback to Environment.TickCount in milliseconds, matching Frequency 1000. It turns
			// negative after about 24.9 days of uptime.
			return Environment.TickCount;
		}
	}
}
#pragma warning restore 1591
}
