/*
 * Observes the eyeTracking.profiles state as a list of profile names. It overrides extraction to
 * read the state as an enumerable of strings and copy it into a new List.
 */
using System.Collections.Generic;
using Tobii.Interaction;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Foundation.States
{
	public class ProfilesStateObserver
	  : EngineStateObserver<List<string>>, IProfilesStateObserver
	{
		public ProfilesStateObserver(IContext context)
		  : base(context, "eyeTracking.profiles")
		{
		}

		protected override EngineStateValue<List<string>> ExtractValue(StateBag stateBag)
		{
			return ExtractProfiles(stateBag, "eyeTracking.profiles");
		}

		public EngineStateValue<List<string>> ExtractProfiles(StateBag stateBag, string statePath)
		{
			if (stateBag.TryGetStateValueAsEnumerable(out IEnumerable<string> profiles, "eyeTracking.profiles"))
			{
				return new EngineStateValue<List<string>>(new List<string>(profiles));
			}

			// When the bag has no readable profile list, the result is Invalid rather than an
			// empty list.
			return EngineStateValue<List<string>>.Invalid;
		}
	}
}
