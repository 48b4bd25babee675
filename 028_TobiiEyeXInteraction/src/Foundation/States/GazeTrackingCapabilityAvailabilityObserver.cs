/*
 * Observes the capabilities.gazeTracking.availability state path, typed as Availability, and adds
 * nothing to the EngineStateObserver base.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class GazeTrackingCapabilityAvailabilityObserver
	  : EngineStateObserver<Availability>, IGazeTrackingCapabilityAvailabilityObserver
	{
		public GazeTrackingCapabilityAvailabilityObserver(IContext context)
		  : base(context, "capabilities.gazeTracking.availability")
		{
		}
	}
}
