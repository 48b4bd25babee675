using System;
using System.Windows.Media;

namespace Tobii.QuavaRia.Client.Interaction
{
    /// <summary>
    /// What a region passes to another region when focus moves between them.
    /// </summary>
    public interface IFeedbackApplicable
    {
        Geometry BoundingGeometry { get; }

        bool HasFocus { get; }
    }

    /// <summary>
    /// A region of the screen or of a window that gaze can focus and activate. The properties left null
    /// are decided by the server's settings.
    /// </summary>
    public interface IInteractionRegion : IFeedbackApplicable
    {
        InteractionRegionIdentifier RegionIdentifier { get; }

        RegionBindingType BindingType { get; }

        new bool HasFocus { get; set; }

        bool IsActivating { get; set; }

        bool? Enabled { get; set; }

        TimeSpan? DwellTime { get; set; }

        bool? CanActivate { get; set; }

        bool? ModallyExclusive { get; set; }

        bool? HideFeedbackIndicator { get; set; }

        bool? AlwaysInteractive { get; set; }

        ActivationMethod? ActivationMethod { get; set; }

        /// <summary>
        /// True when the region must be used through Invoke, from the thread that owns it.
        /// </summary>
        bool InvokeRequired { get; }

        object Invoke(Delegate method, params object[] args);

        event EventHandler<ActivateEventArgs> Activate;

        void OnActivate(ActivationSource source);

        void OnFocusEnter(IFeedbackApplicable fromRegion);

        void OnFocusLeave(IFeedbackApplicable toRegion);
    }
}
