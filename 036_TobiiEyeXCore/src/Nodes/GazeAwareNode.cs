/*
 * Keeps per-interactor gaze-aware timing state keyed by id and reports which interactors stopped
 * or started being aware. The input triple holds tracked, added and updated interactors, and only
 * those carrying a GazeAware behavior are considered. Tracked interactors have their entry taken
 * and are reported lost if they were aware. Added interactors get a new entry whose start time is
 * backdated by at most 30 ms. Updated interactors are re-evaluated against their delay. The output
 * is a timestamped pair of (lost awareness, gained awareness) lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Core.Nodes
{
	class GazeAwareNode : PropagatorNode<ITimestampedData<Tuple<IEnumerable<IInteractor>, IEnumerable<IInteractor>, IEnumerable<IInteractor>>>, ITimestampedData<Tuple<IEnumerable<IInteractor>, IEnumerable<IInteractor>>>>
	{
		/// <summary>
		/// Negative infinity makes the first batch backdate its start to now - 30.
		/// </summary>
		private double _lastTimestamp = double.NegativeInfinity;
		private readonly Dictionary<string, InteractorGazeAwareInfo> _gazeAwareInfos = new Dictionary<string, InteractorGazeAwareInfo>();

		public GazeAwareNode(bool moreThanOneLink) : base(moreThanOneLink)
		{
		}

		/// <summary>
		/// Records when an interactor's gaze-aware timer began. IsAware turns true once the elapsed
		/// time reaches the configured delay.
		/// </summary>
		private class InteractorGazeAwareInfo
		{
			private readonly double _startTime;
			private double _delayTime;

			public InteractorGazeAwareInfo(double startTime)
			{
				_startTime = startTime;
			}

			public bool WasAware { get; set; }
			public bool IsAware { get; set; }

			/// <summary>
			/// Returns false when the interactor no longer has a GazeAware behavior, which tells
			/// the caller to drop the entry.
			/// </summary>
			public bool Update(IInteractor interactor, double now)
			{
				IBehavior gazeAware;
				if (!interactor.TryGetBehavior(out gazeAware, BehaviorType.GazeAware))
				{
					return false;
				}

				// Normal mode, or no data at all, means zero delay, so the interactor is aware on
				// its first update.
				if (gazeAware.Data == null || gazeAware.Data.GetValue<GazeAwareMode>("GazeAwareMode") == GazeAwareMode.Normal)
				{
					_delayTime = 0;
				}
				else
				{
					_delayTime = gazeAware.Data.GetValueLean<double>("DelayTime");
				}

				WasAware = IsAware;
				// Example: start 970, delay 100. At now 1050 the elapsed time is 80, so it is not
				// aware. At now 1070 the elapsed time is 100, so it is aware, and because WasAware
				// is false the caller reports it as newly aware.
				IsAware = (now - _startTime >= _delayTime);
				return true;
			}
		}


		public override void OnDataReceived(ITimestampedData<Tuple<IEnumerable<IInteractor>, IEnumerable<IInteractor>, IEnumerable<IInteractor>>> inputData)
		{
			Instrumentation.Increment(CounterEnum.GazeAwareNode);

			double now = inputData.Timestamp;
			// Example: with last 1000 and now 1020 the offset is 1000. With last 1000 and now 1100
			// the gap exceeds 30, so the offset is 1070.
			double delayOffset = now - _lastTimestamp > 30 ? now - 30 : _lastTimestamp;

			IEnumerable<IInteractor> tracked = FilterInteractors(inputData.Data.Item1);
			IEnumerable<IInteractor> added = FilterInteractors(inputData.Data.Item2);
			IEnumerable<IInteractor> updated = FilterInteractors(inputData.Data.Item3);

			var wasAwareInteractors = new List<IInteractor>();
			var becomeAwareInteractors = new List<IInteractor>();

			foreach (IInteractor interactor in tracked)
			{
				InteractorGazeAwareInfo info;
				// An entry that was aware at that moment is reported as having lost awareness.
				if (_gazeAwareInfos.TryConsumeValue(interactor.Id, out info) && info.IsAware)
				{
					wasAwareInteractors.Add(interactor);
				}
			}

			// Runs before the updated loop, so an interactor that is both added and updated in one
			// batch is evaluated right away. Add throws if the id already has an entry.
			foreach (IInteractor interactor in added)
			{
				_gazeAwareInfos.Add(interactor.Id, new InteractorGazeAwareInfo(delayOffset));
			}


			foreach (IInteractor interactor in updated)
			{
				InteractorGazeAwareInfo info;
				// Updated interactors with no entry are ignored.
				if (_gazeAwareInfos.TryGetValue(interactor.Id, out info))
				{
					// The behavior is gone, so the entry is removed, and the interactor is
					// reported as lost only if it was aware.
					if (!info.Update(interactor, now))
					{
						if (info.IsAware)
						{
							wasAwareInteractors.Add(interactor);
						}

						_gazeAwareInfos.Remove(interactor.Id);
						continue;
					}

					if (info.IsAware)
					{
						if (!info.WasAware)
						{
							becomeAwareInteractors.Add(interactor);
						}
					}
					else
					{
						if (info.WasAware)
						{
							wasAwareInteractors.Add(interactor);
						}
					}
				}
			}

			// Saved only after processing, so the next batch backdates new entries from this
			// timestamp.
			_lastTimestamp = now;
			Post(TimestampedData.Create(wasAwareInteractors.AsEnumerable(), becomeAwareInteractors.AsEnumerable(), now));
		}

		static IEnumerable<IInteractor> FilterInteractors(IEnumerable<IInteractor> interactors)
		{
			return interactors.Where(interactor => interactor.HasBehavior(BehaviorType.GazeAware));
		}
	}
}
