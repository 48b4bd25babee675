/*
 * Carries the region whose highlight changed plus two focus flags. ScreenRegionSelector re-raises
 * the same instance it receives, so a subscriber that sets a flag changes it for later subscribers
 * too.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.ScreenRegionSelecting.ViewModels
{
    public class ScreenRegionHighlightChangedEventArgs : EventArgs
    {
        public ScreenRegion ScreenRegion { get; private set; }
        public bool HasTentativeActivationFocus { get; set; }
        public bool HasActivationFocus { get; set; }

        public ScreenRegionHighlightChangedEventArgs(ScreenRegion screenRegion, bool hasTentativeActivationFocus, bool hasActivationFocus)
        {
            ScreenRegion = screenRegion;
            HasTentativeActivationFocus = hasTentativeActivationFocus;
            HasActivationFocus = hasActivationFocus;
        }
    }
}
