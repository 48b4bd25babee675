namespace ZalreRia.SharedComponents.EyeTrackerDevices.Standard
{
    using System;
    using System.Linq;

    /// <summary>
    /// A kind of eye tracker known by its model name: a reported model matches when, ignoring case,
    /// spaces and punctuation, it contains the name. Serial numbers are matched by the prefixes
    /// given, if any.
    /// </summary>
    public class EyeTrackerIdentifier : IEyeTrackerIdentifier
    {
        private readonly string[] _serialNumberPrefixes;

        public EyeTrackerIdentifier(string model, params string[] serialNumberPrefixes)
        {
            Model = model;
            _serialNumberPrefixes = serialNumberPrefixes ?? new string[0];
        }

        public string Model { get; private set; }

        public bool IsModel(string model)
        {
            return !string.IsNullOrWhiteSpace(model) && Normalize(model).Contains(Normalize(Model));
        }

        public bool IsSerialNumber(string serialNumber)
        {
            return !string.IsNullOrWhiteSpace(serialNumber) && _serialNumberPrefixes.Any(prefix => serialNumber.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }

        public override bool Equals(object obj)
        {
            var other = obj as IEyeTrackerIdentifier;
            return other != null && string.Equals(Normalize(Model), Normalize(other.Model), StringComparison.Ordinal);
        }

        public override int GetHashCode()
        {
            return Normalize(Model).GetHashCode();
        }

        public override string ToString()
        {
            return Model;
        }

        private static string Normalize(string name)
        {
            return new string(name.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }
    }
}
