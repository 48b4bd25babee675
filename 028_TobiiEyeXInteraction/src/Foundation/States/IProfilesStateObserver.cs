using System.Collections.Generic;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Foundation.States
{
    /// <summary>
    /// Observes the profile names.
    /// </summary>
    public interface IProfilesStateObserver : IEngineStateObserver<List<string>>
    {
    }
}
