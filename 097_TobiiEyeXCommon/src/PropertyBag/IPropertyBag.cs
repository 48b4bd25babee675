using System.Collections.Generic;

namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// A set of named properties.
    /// </summary>
    public interface IPropertyBag
    {
        IEnumerable<string> PropertyNames { get; }

        bool TryGetProperty(string name, out IProperty property);

        IProperty[] GetProperties();
    }

    /// <summary>
    /// A property bag that properties can be added to.
    /// </summary>
    public interface IMutablePropertyBag : IPropertyBag
    {
        IProperty CreateProperty(string name, System.Type valueType, object[] attributes = null);
    }

    /// <summary>
    /// A property bag that tells when one of its properties changed.
    /// </summary>
    public interface IObservablePropertyBag : IPropertyBag
    {
        event System.EventHandler<PropertyBagPropertyChangedEventArgs> PropertyChanged;
    }

    /// <summary>
    /// The property bag built from the application settings.
    /// </summary>
    public interface IAppSettingsPropertyBag : IPropertyBag
    {
    }

    /// <summary>
    /// An object that can give itself as a property bag.
    /// </summary>
    public interface IPropertyBagConvertible
    {
        IPropertyBag ConvertToPropertyBag();
    }

    /// <summary>
    /// An object that can read itself from a property bag; false when the bag does not describe it.
    /// </summary>
    public interface IPropertyBagFactory
    {
        bool FromPropertyBag(IPropertyBag propertyBag);
    }
}
