namespace Tobii.GazeSelection.Common.Settings
{
    using System;

    /// <summary>
    /// A named setting and the value it has until another is stored.
    /// </summary>
    public abstract class Setting
    {
        protected Setting(string name, Type valueType, object defaultValue)
        {
            Name = name;
            ValueType = valueType;
            DefaultValue = defaultValue;
        }

        public string Name { get; private set; }

        public Type ValueType { get; private set; }

        public object DefaultValue { get; private set; }
    }

    /// <summary>
    /// A setting whose value is of type <typeparamref name="T"/>.
    /// </summary>
    public sealed class Setting<T> : Setting
    {
        public Setting(string name, T defaultValue)
            : base(name, typeof(T), defaultValue)
        {
        }
    }

    public enum ActivationMethod
    {
        Dwell,
        Switch
    }

    /// <summary>
    /// The gaze keyboard's height; the values are percentages of the screen height.
    /// </summary>
    public enum KeyboardSize
    {
        Small = 24,
        Large = 33
    }

    public enum TaskbarDockSide
    {
        Left,
        Right
    }
}
