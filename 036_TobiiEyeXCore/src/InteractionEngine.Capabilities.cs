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
            var usePresenceStream = (capabilities ?? Enumerable.Empty<Capability>()).Any(capability =>
                capability.Id == StreamTypeBits.Presence && capability.Availability == Availability.Available && capability.Enabled);
            _stateManager.SetStateValueAsync("signal.presence.useDedicatedStream", usePresenceStream);
        }
    }
}
