/*
 * Binds the EngineStateObserver base to the state path eyeTracking.currentprofile.trackedeyes,
 * typed as TrackedEyes, and adds no behaviour of its own.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class CurrentProfileTrackedEyesObserver
	  : EngineStateObserver<TrackedEyes>, ICurrentProfileTrackedEyesObserver
	{
		public CurrentProfileTrackedEyesObserver(IContext context)
		  : base(context, "eyeTracking.currentprofile.trackedeyes")
		{
		}
	}
}
