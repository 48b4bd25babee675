/*
 * Internal XAML-facing lookup that finds the WPF interactor for an element or creates one for it.
 */
using System.Windows;

namespace Tobii.Interaction.Wpf
{
    internal interface IWpfInteractorAgentXaml
    {
        WpfInteractor FindInteractor(FrameworkElement element);
        WpfInteractor AddInteractorFor(FrameworkElement element);
    }
}
