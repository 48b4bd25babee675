using System.Collections.Generic;
using System.Windows;

namespace Tobii.QuavaRia.Client.Utilities
{
    /// <summary>
    /// Writes the interaction attached properties. A property's change callback acknowledges that it ran;
    /// WPF runs no callback when the value set equals the current one, and then the shim runs it itself
    /// (by clearing and setting again), so a region that was dropped behind the property's back is
    /// registered again when the same value is set anew.
    /// </summary>
    internal interface IDependencyPropertyShim
    {
        void SetValue(DependencyProperty property, DependencyObject element, object value);

        void AcknowledgeCallback(DependencyProperty property);
    }

    internal sealed class DependencyPropertyShim : IDependencyPropertyShim
    {
        private readonly HashSet<DependencyProperty> _acknowledged = new HashSet<DependencyProperty>();

        public void SetValue(DependencyProperty property, DependencyObject element, object value)
        {
            _acknowledged.Remove(property);
            element.SetValue(property, value);

            var metadata = property.GetMetadata(element);
            if (!_acknowledged.Contains(property) && metadata.PropertyChangedCallback != null && value != null)
            {
                element.ClearValue(property);
                element.SetValue(property, value);
            }
        }

        public void AcknowledgeCallback(DependencyProperty property)
        {
            _acknowledged.Add(property);
        }
    }
}
