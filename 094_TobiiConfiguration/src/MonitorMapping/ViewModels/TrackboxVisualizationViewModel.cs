/*
 * Minimal trackbox step: Apply raises Completed, which MonitorMappingViewModel turns into a
 * Success result, and the background fades in by default.
 */
using System;
using Tobii.Configuration.Common.Utils;

namespace Tobii.Configuration.MonitorMapping.ViewModels
{
    public class TrackboxVisualizationViewModel : PropertyChangedBase
    {
        public virtual event EventHandler Completed;

        public TrackboxVisualizationViewModel()
        {
            FadeInBackground = true;
        }

        public bool FadeInBackground { get; set; }

        public void Apply()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }
    }
}
