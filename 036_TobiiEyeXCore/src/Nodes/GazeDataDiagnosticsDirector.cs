/*
 * Publishes each gaze data diagnostics sample through the StreamingDataDirector base.
 * CreateBehaviors builds a single diagnostics behavior, and CreateEvent wraps it in an event for
 * an interactor.
 */
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class GazeDataDiagnosticsDirector : StreamingDataDirector<TimestampedGazeDataDiagnostics>
	{
		public GazeDataDiagnosticsDirector(IInteractionEventTarget eventTarget) : base(eventTarget)
		{
		}

		protected override IList<IBehavior> CreateBehaviors(TimestampedGazeDataDiagnostics timestampedDiagnostics)
		{
			var behavior = Foundation.GazeDataDiagnosticsBehavior.Create(
				timestampedDiagnostics.IsValid,
				timestampedDiagnostics.InFixation,
				timestampedDiagnostics.InSaccade,
				timestampedDiagnostics.Noise,
				timestampedDiagnostics.Quality
			);

			// The sample timestamp is added as an extra "Timestamp" property, because the Create
			// call does not take it.
			behavior
				.GetOrCreateProperty("Timestamp")
				.Value = timestampedDiagnostics.Timestamp;

			return new List<IBehavior> { behavior };
		}

		protected override IInteractionEvent CreateEvent(IInteractor interactor, TimestampedGazeDataDiagnostics timestampedEyePosition, IList<IBehavior> behaviors)
		{
			// Only the first behavior is used. CreateBehaviors here always returns exactly one.
			return EngineInteractionEvent.Create(interactor, new[] { behaviors.First() });
		}
	}
}
