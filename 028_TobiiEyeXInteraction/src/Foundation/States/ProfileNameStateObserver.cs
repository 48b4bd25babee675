/*
 * Observes the eyeTracking.currentprofile.name state as a string and adds nothing to the
 * EngineStateObserver base.
 */
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class ProfileNameStateObserver
	  : EngineStateObserver<string>, IProfileNameStateObserver
	{
		public ProfileNameStateObserver(IContext context)
		  : base(context, "eyeTracking.currentprofile.name")
		{
		}
	}
}
