/*
 * Streams gaze point packets to interactors through the StreamingDataDirector base. Each event's
 * behavior is tagged with the mode fixed at construction.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core.Nodes
{
	class GazePointDataDirector : StreamingDataDirector<Foundation.TimestampedVector2Package>
	{
		private readonly GazePointDataMode _mode;

		public GazePointDataDirector(IInteractionEventTarget eventTarget, GazePointDataMode mode) : base(eventTarget)
		{
			_mode = mode;
		}

		protected override IList<IBehavior> CreateBehaviors(Foundation.TimestampedVector2Package eventData)
		{
			// One behavior per packet. Building the event is left to the base class.
			var behavior = Foundation.GazePointDataEventBehavior.Create(_mode, eventData);
			return new[] { behavior };
		}
	}
}
