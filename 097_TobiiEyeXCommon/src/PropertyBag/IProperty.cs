namespace Tobii.EyeX.Common.PropertyBag
{
    /// <summary>
    /// A named, typed value of a property bag.
    /// </summary>
    public interface IProperty
    {
        string Name { get; }

        object[] Attributes { get; }

        System.Type ValueType { get; }

        object Value { get; set; }
    }

    /// <summary>
    /// A property whose observers can be told that its value changed.
    /// </summary>
    public interface IObservableProperty : IProperty
    {
        void NotifyChanged();
    }
}
