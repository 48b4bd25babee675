// Stands in for the eye-tracking framework client's WPF region controller (see HostManager.cs).
using System.Windows;

namespace ZalreRia.FrameworkAbstraction.Client.Wpf
{
    public class WpfPropertiesController
    {
        public static readonly DependencyProperty IgnoreCommandBindingProperty =
            DependencyProperty.RegisterAttached("IgnoreCommandBinding", typeof(bool), typeof(WpfPropertiesController), new PropertyMetadata(false));

        /// <summary>
        /// With true, activating the element by gaze does not run its command.
        /// </summary>
        public void SetIgnoreCommandBinding(DependencyObject element, bool value)
        {
            element.SetValue(IgnoreCommandBindingProperty, value);
        }
    }
}
