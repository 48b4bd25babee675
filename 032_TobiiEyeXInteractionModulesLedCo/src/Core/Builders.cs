using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Internal
{
    /// <summary>
    /// Thrown when a builder is asked to build from parameters that do not fit together.
    /// </summary>
    public class BuilderAssertionException : Exception
    {
        public BuilderAssertionException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Builds key LEDs on the keyboard deck from a position in the deck plane (U to the right, V
    /// toward the user, in millimetres). The builder is a cursor: location, size and properties
    /// stay for the next key until changed, and TranslateRight/TranslateDown step by the current
    /// size. In LED space U is X, V is Z and the deck is at Y = 0.
    /// </summary>
    internal class LedBuilder2D : IBuilder<Led>
    {
        private const float StandardKeyPitchMillimeters = 19.05f;

        private float _u;
        private float _v;
        private LocationReference _reference = LocationReference.TopLeft;
        private Size _size = new Size(StandardKeyWidth(), StandardKeyHeight());
        private LedProperty _properties;
        private LedId _id;

        public static float StandardKeyWidth() => StandardKeyPitchMillimeters;

        public static float StandardKeyHeight() => StandardKeyPitchMillimeters;

        public LedBuilder2D Location(float u, float v, LocationReference reference)
        {
            _u = u;
            _v = v;
            _reference = reference;
            return this;
        }

        public LedBuilder2D LocationU(float u)
        {
            _u = u;
            return this;
        }

        public LedBuilder2D LocationV(float v)
        {
            _v = v;
            return this;
        }

        public LedBuilder2D Size(float width, float height)
        {
            _size = new Size(width, height);
            return this;
        }

        public LedBuilder2D SetStandardKeySize()
        {
            return Size(StandardKeyWidth(), StandardKeyHeight());
        }

        public LedBuilder2D TranslateRight()
        {
            _u += _size.Width;
            return this;
        }

        public LedBuilder2D TranslateDown()
        {
            _v += _size.Height;
            return this;
        }

        public LedBuilder2D Properties(LedProperty properties)
        {
            _properties = properties;
            return this;
        }

        public LedBuilder2D Id(LedId id)
        {
            _id = id;
            return this;
        }

        public Led Build()
        {
            float minU = _u, minV = _v;
            switch (_reference)
            {
                case LocationReference.TopRight:
                    minU -= _size.Width;
                    break;
                case LocationReference.BottomRight:
                    minU -= _size.Width;
                    minV -= _size.Height;
                    break;
                case LocationReference.BottomLeft:
                    minV -= _size.Height;
                    break;
                case LocationReference.Center:
                    minU -= _size.Width / 2f;
                    minV -= _size.Height / 2f;
                    break;
            }

            var bounds = new BoundingBox(minU, 0f, minV, minU + _size.Width, 0f, minV + _size.Height);
            return new Led(_id, _properties, bounds, KnownColor.Black, 0, 0);
        }
    }

    /// <summary>
    /// Builds an LED from its box in LED space and its vendor SDK ids.
    /// </summary>
    internal class LedBuilder3D : IBuilder<Led>
    {
        private LedId _id;
        private BoundingBox _bounds = new BoundingBox(0, 0, 0, 0, 0, 0);
        private LedProperty _properties;
        private uint _vendorApiId;
        private uint _deviceId;

        public LedBuilder3D Id(LedId id)
        {
            _id = id;
            return this;
        }

        public LedBuilder3D Bounds(float minX, float minY, float minZ, float maxX, float maxY, float maxZ)
        {
            _bounds = new BoundingBox(minX, minY, minZ, maxX, maxY, maxZ);
            return this;
        }

        public LedBuilder3D Properties(LedProperty properties)
        {
            _properties = properties;
            return this;
        }

        public LedBuilder3D VendorApiId(uint vendorApiId)
        {
            _vendorApiId = vendorApiId;
            return this;
        }

        public LedBuilder3D DeviceId(uint deviceId)
        {
            _deviceId = deviceId;
            return this;
        }

        public Led Build()
        {
            return new Led(_id, _properties, _bounds, KnownColor.Black, _vendorApiId, _deviceId);
        }
    }
}
