/*
 * Carries the two activation-focus flags and the originating interactor for a routed event whose
 * RoutedEvent is fixed to Behaviors.ActivationFocusChangedEvent at construction.
 */
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    /// <summary>
    /// Routed event arguments for the ActivationFocusChanged event.
    /// </summary>
    public class ActivationFocusChangedRoutedEventArgs : RoutedEventArgs
    {
        public ActivationFocusChangedRoutedEventArgs(bool hasTentativeActivationFocus, bool hasActivationFocus, WpfInteractor interactor)
        {
            // Set here so callers can raise the instance without assigning the routed event
            // themselves.
            RoutedEvent = Behaviors.ActivationFocusChangedEvent;
            HasTentativeActivationFocus = hasTentativeActivationFocus;
            HasActivationFocus = hasActivationFocus;
            Interactor = interactor;
        }

        public WpfInteractor Interactor { get; private set; }
        public bool HasTentativeActivationFocus { get; set; }
        public bool HasActivationFocus { get; set; }
    }
}
