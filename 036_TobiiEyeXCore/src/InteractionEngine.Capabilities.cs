using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.EyeTracking;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Core
{
    public partial class InteractionEngine
    {
        private readonly IStateManager _stateManager;

        /// <summary>
        /// Presence is taken from the tracker's own presence stream while the active host offers
        /// it, and derived from gaze otherwise.
        /// </summary>
        private void EyeTrackingHostOnCapabilitiesChanged(object sender, IEnumerable<Capability> capabilities)
        {
            var presence = (capabilities ?? Enumerable.Empty<Capability>()).Where(capability => capability.Id == StreamTypeBits.Presence).ToList();
            var usePresenceStream = presence.Any(capability => capability.Availability == Availability.Available && capability.Enabled);
            _stateManager.SetStateValueAsync("signal.presence.useDedicatedStream", usePresenceStream);
        }
    }
}
