/*
 * Binds the EngineStateObserver base to the capabilities.gazeTracking.enabled path as a bool, with
 * no behaviour of its own.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class GazeTrackingCapabilityEnabledObserver
	  : EngineStateObserver<bool>, IGazeTrackingCapabilityEnabledObserver
	{
		public GazeTrackingCapabilityEnabledObserver(IContext context)
		  : base(context, "capabilities.gazeTracking.enabled")
		{
		}
	}
}
