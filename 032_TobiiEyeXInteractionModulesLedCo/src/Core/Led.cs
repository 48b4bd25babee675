namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// One LED of a device: its place in millimetres, what it is, and the colour last set. Setting
    /// a new colour marks it and its device for the next update.
    /// </summary>
    internal sealed class Led : IInvalidatable
    {
        private Color _color;

        public Led(LedId id, LedProperty properties, IBounds bounds, Color color, uint vendorApiId, uint deviceId)
        {
            Id = id;
            Properties = properties;
            Bounds = bounds;
            _color = color;
            VendorApiId = vendorApiId;
            DeviceId = deviceId;
        }

        public LedId Id { get; }

        public LedProperty Properties { get; }

        public IBounds Bounds { get; }

        /// <summary>
        /// The vendor SDK's index of this light on its device.
        /// </summary>
        public uint VendorApiId { get; }

        public uint DeviceId { get; }

        public IInvalidatable Parent { get; set; }

        public bool Invalidated { get; private set; }

        public Color Color
        {
            get { return _color; }
            set
            {
                if (_color.Equals(value))
                {
                    return;
                }

                _color = value;
                Invalidate();
            }
        }

        public void Invalidate()
        {
            Invalidated = true;
            Parent?.Invalidate();
        }

        public void ClearInvalidationFlag()
        {
            Invalidated = false;
        }
    }
}
