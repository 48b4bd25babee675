/*
 * Runs an action at most once per delay, using one static timestamp shared by every caller,
 * whichever action is passed.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Windows;

namespace Tobii.EyeX.Mediation
{
	public static class Delayer
	{
		private static ITimestamper _timestamper;

		private static double _lasttime;

		public static void CallIfPassed(Action action, int delayTime)
		{
			if (_timestamper == null)
			{
				_timestamper = Composition.Container.Resolve<ITimestamper>();
			}

			double currTime = _timestamper.GetTimestampMs();
			double diffMs = (currTime - _lasttime);

			// check if it's time
			if (diffMs < delayTime)
			{
				return;
			}

			action();
			// The timestamp advances only when the action runs, so skipped calls do not extend the
			// wait.
			_lasttime = currTime;
		}
	}
}
