// Stands in for a region of the host app's gaze region interaction (the host is not in the tree).
using System;
using System.Windows;
using Briteza.EyeTracking.RegionInteraction.Models.Activation;
using Briteza.EyeTracking.RegionInteraction.Models.EventArgs;

namespace Briteza.EyeTracking.RegionInteraction
{
    public class InteractionRegion
    {
        public InteractionRegion(Rect area, IFeedback feedback)
        {
            Area = area;
            Feedback = feedback;
        }

        public event EventHandler<FocusChangedEventArgs> FocusChanged;
        public event EventHandler<ActivationEventArgs> Activated;

        public Rect Area { get; }
        public IFeedback Feedback { get; }
        public ActivationMethod ActivationMethod { get; set; }
        /// <summary>Gaze time in ms before a dwell activation.</summary>
        public int DwellTime { get; set; } = 800;
        /// <summary>When true, a region kept in focus activates again after each dwell.</summary>
        public bool? ContinuousActivationEnabled { get; set; }

        internal void SetFocus(bool hasGaze)
        {
            Feedback?.OnFocusChanged(hasGaze);
            FocusChanged?.Invoke(this, new FocusChangedEventArgs(hasGaze));
        }

        internal void Activate() => Activated?.Invoke(this, new ActivationEventArgs());
    }
}
