using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.EyeX.Interaction.Foundation.Interactors;

namespace Tobii.EyeX.Interaction.Core.ViewModels
{
    /// <summary>
    /// The overlay that draws highlight frames around interactors and screen regions.
    /// </summary>
    public interface IHighlightDisplay
    {
        event EventHandler EmergencyVisibility;

        HighlightStyle Style { get; set; }

        bool IsEnabled { get; set; }

        void Activate(IHighlightableInteractor interactor, Action activationCallback);

        void Highlight(IEnumerable<IHighlightableInteractor> interactors, Action highligthedCallback, bool shouldClearPreviousHighlight = true);

        void Highlight(Rect bounds, Action highligthedCallback = null, FocusType focusType = FocusType.ActivationFocus);

        void ClearAllHighlights(IEnumerable<string> windowIds = null);

        void ClearHighlightsOfType(FocusType focusType);

        void Unhighlight(IHighlightableInteractor interactor);

        void ForceToFront();

        void SetOccluders(List<WindowOccluder> occluders);
    }
}
