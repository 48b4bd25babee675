/*
 * Event data pairing the previously shown view with the newly shown one; the constructor stores
 * both without checks.
 */
using System.Windows;

namespace Briteza.Bundle.ViewModels.EventArgs
{
    public class ViewChangedEventArgs : System.EventArgs
    {
        public ViewChangedEventArgs(FrameworkElement previousView, FrameworkElement currentView)
        {
            PreviousView = previousView;
            CurrentView = currentView;
        }

        public FrameworkElement PreviousView { get; }

        public FrameworkElement CurrentView { get; }
    }
}
