using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Modules.LedControl.Device;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// Something that has to be sent to the devices again after a change.
    /// </summary>
    public interface IInvalidatable
    {
        void Invalidate();
    }

    /// <summary>
    /// Writes colours to LEDs; the colours reach the devices on RequestUpdate.
    /// </summary>
    public interface IColorWriter
    {
        bool SetColor(Color color);

        bool SetColor(LedId id, Color color);

        bool RequestUpdate();
    }

    /// <summary>
    /// Access to the LEDs of every supported device; only the most recently created control holds
    /// access at a time.
    /// </summary>
    public interface ILedControl : IColorWriter, IDisposable
    {
        event EventHandler<EventArgs> AccessAquired;

        event EventHandler<EventArgs> AccessLost;

        bool HasAccess();
    }

    /// <summary>
    /// An axis-aligned box in LED space (millimetres).
    /// </summary>
    public interface IBounds
    {
        float MinX { get; }
        float MaxX { get; }
        float MinY { get; }
        float MaxY { get; }
        float MinZ { get; }
        float MaxZ { get; }

        /// <summary>
        /// The box seen along the plane normal, as drawing-plane bounds.
        /// </summary>
        Bounds Project(Vector3 planeNormal);

        /// <summary>
        /// Moves this box in place.
        /// </summary>
        void Transform(Matrix matrix);
    }

    /// <summary>
    /// The devices and LEDs of a control, in device order, and queries over their properties.
    /// </summary>
    internal interface ILedEnumerator
    {
        IReadOnlyList<ILedDevice> Devices { get; }

        IReadOnlyList<Led> Leds { get; }

        bool Contains(LedId key);

        IEnumerable<Led> this[LedId key] { get; }

        IReadOnlyList<int> QueryLeds(LedDeviceProperty deviceMask, QueryComparisonMethod deviceComparisonMethod = QueryComparisonMethod.Match);

        IReadOnlyList<int> QueryLeds(LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match);

        IReadOnlyList<int> QueryLeds(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match);

        IEnumerable<int> EnumerateQueryLeds(LedDeviceProperty deviceMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match);

        IEnumerable<int> EnumerateQueryLeds(LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match);

        IEnumerable<int> EnumerateQueryLeds(LedDeviceProperty deviceMask, LedProperty ledMask, QueryComparisonMethod comparisonMethod = QueryComparisonMethod.Match);
    }

    /// <summary>
    /// Raised by a vendor backend that cannot be used (no device, SDK failure, unsupported interval).
    /// </summary>
    public class VendorSpecificDeviceException : Exception
    {
        public VendorSpecificDeviceException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Which vendors' and products' devices a control may use.
    /// </summary>
    public class LedControlConfiguration
    {
        private readonly HashSet<DeviceIdentifier> _products = new HashSet<DeviceIdentifier>();
        private bool _allProducts;

        public static LedControlConfiguration AllVendorsAllProductsEnabled => new LedControlConfiguration { _allProducts = true };

        public LedControlConfiguration EnableProduct(DeviceIdentifier product)
        {
            _products.Add(product);
            return this;
        }

        public bool AcceptVendor(ushort vendorId)
        {
            if (_allProducts)
            {
                return true;
            }

            foreach (var product in _products)
            {
                if (product.Vid == vendorId)
                {
                    return true;
                }
            }

            return false;
        }

        public bool AcceptProduct(DeviceIdentifier product)
        {
            return _allProducts || _products.Contains(product);
        }
    }
}
