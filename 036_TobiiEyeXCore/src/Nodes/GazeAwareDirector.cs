/*
 * Leaf node that turns gaze-aware transitions into engine events. Each interactor in the first
 * list gets an event with hasGaze false, and each interactor in the second list gets one with
 * hasGaze true. Each event carries the batch timestamp.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Core.Nodes.Base;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class GazeAwareDirector : LeafNode<ITimestampedData<Tuple<IEnumerable<IInteractor>, IEnumerable<IInteractor>>>>
	{
		private readonly IInteractionEventTarget _eventTarget;

		public GazeAwareDirector(IInteractionEventTarget eventTarget)
		{
			_eventTarget = eventTarget;
		}

		public override void OnDataReceived(ITimestampedData<Tuple<IEnumerable<IInteractor>, IEnumerable<IInteractor>>> data)
		{
			// Losses are sent before gains, so within one batch every lost-gaze event precedes
			// every gained-gaze event.
			SendEventsForInteractors(data.Data.Item1, false, data.Timestamp);
			SendEventsForInteractors(data.Data.Item2, true, data.Timestamp);
		}

		private void SendEventsForInteractors(IEnumerable<IInteractor> interactors, bool hasGaze, double timestamp)
		{
			foreach (IInteractor interactor in interactors)
			{
				SendEventForInteractor(hasGaze, interactor, timestamp);
			}
		}

		private void SendEventForInteractor(bool hasGaze, IInteractor interactor, double timestamp)
		{
			// Each interactor has its own try block, so a failure is logged as a warning and the
			// remaining interactors still get their events.
			try
			{
				var gazeAwareBehavior = Foundation.GazeAwareEventBehavior.Create(timestamp, hasGaze);
				var evt = EngineInteractionEvent.Create(interactor, new IBehavior[] { gazeAwareBehavior });

				_eventTarget.HandleEvent(evt);
			}
			catch (InvalidEventException e)
			{
				this.LogWarning("Send event for interactor failed", e);
			}
			catch (Exception e)
			{
				this.LogWarning("Send event for interactor failed", e);
			}
		}
	}
}
