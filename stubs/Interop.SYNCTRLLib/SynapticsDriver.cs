// Stands in for the Synaptics touchpad COM driver (SynCtrl type library): the driver's touchpads are simulated.
// A test (or host) adds touchpads with their properties and feeds them finger packets; the API, device and group
// controls below read them as the driver's controls would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SYNCTRLLib
{
    /// <summary>
    /// One finger of a packet: sensor coordinates, finger state flags, button state flags and the extra finger state
    /// (fingers down in the low byte, the most fingers down at once in the next byte).
    /// </summary>
    public struct SynFingerPacket
    {
        public SynFingerPacket(int x, int y, int fingerState, int buttonState, int extraFingerState)
        {
            X = x;
            Y = y;
            FingerState = fingerState;
            ButtonState = buttonState;
            ExtraFingerState = extraFingerState;
        }

        public int ExtraFingerState { get; }

        public int X { get; }
        public int Y { get; }
        public int FingerState { get; }
        public int ButtonState { get; }
    }

    /// <summary>
    /// The simulated driver: its version and its touchpads.
    /// </summary>
    public static class SimulatedSynapticsDriver
    {
        internal sealed class Device
        {
            public readonly Dictionary<SynDeviceProperty, int> Properties = new Dictionary<SynDeviceProperty, int>();
            public readonly List<SynDeviceCtrl> Controls = new List<SynDeviceCtrl>();
            public SynFingerPacket[] LastGroup = new SynFingerPacket[0];
            public int Acquisitions;
        }

        private static readonly object Lock = new object();
        private static readonly SortedDictionary<int, Device> Devices = new SortedDictionary<int, Device>();

        /// <summary>
        /// 0 when no driver is installed.
        /// </summary>
        public static int DriverVersion { get; set; }

        public static void AddTouchpad(int handle, IDictionary<SynDeviceProperty, int> properties)
        {
            var device = new Device();
            foreach (var property in properties)
            {
                device.Properties[property.Key] = property.Value;
            }
            lock (Lock)
            {
                Devices[handle] = device;
            }
        }

        public static void Reset()
        {
            lock (Lock)
            {
                Devices.Clear();
                DriverVersion = 0;
            }
        }

        public static bool IsAcquired(int handle)
        {
            return GetDevice(handle).Acquisitions > 0;
        }

        /// <summary>
        /// The touchpad reports a packet group; the device controls selected on it raise OnPacket.
        /// </summary>
        public static void Feed(int handle, params SynFingerPacket[] fingers)
        {
            var device = GetDevice(handle);
            SynDeviceCtrl[] controls;
            lock (device.Controls)
            {
                device.LastGroup = fingers.ToArray();
                controls = device.Controls.ToArray();
            }
            foreach (var control in controls)
            {
                control.RaisePacket();
            }
        }

        internal static int FindDevice(int previousHandle)
        {
            lock (Lock)
            {
                if (DriverVersion == 0)
                {
                    return -1;
                }
                var next = Devices.Keys.Where(h => h > previousHandle).ToList();
                return next.Count > 0 ? next[0] : -1;
            }
        }

        internal static Device GetDevice(int handle)
        {
            lock (Lock)
            {
                if (!Devices.TryGetValue(handle, out var device))
                {
                    throw new ArgumentException("No such device: " + handle);
                }
                return device;
            }
        }
    }

    public class SynAPICtrl
    {
        private bool _active;

        public void Initialize()
        {
            if (SimulatedSynapticsDriver.DriverVersion == 0)
            {
                throw new InvalidOperationException("The Synaptics driver is not installed");
            }
        }

        public void Activate() => _active = true;

        public void Deactivate() => _active = false;

        public int GetLongProperty(SynAPIProperty property)
        {
            switch (property)
            {
                case SynAPIProperty.SP_DriverVersion:
                case SynAPIProperty.SP_RequiredDriverVersion:
                case SynAPIProperty.SP_Version:
                    return SimulatedSynapticsDriver.DriverVersion;
                case SynAPIProperty.SP_DevicesPresent:
                    var count = 0;
                    for (var h = SimulatedSynapticsDriver.FindDevice(-1); h != -1; h = SimulatedSynapticsDriver.FindDevice(h))
                    {
                        count++;
                    }
                    return count;
                default:
                    return 0;
            }
        }

        public int FindDevice(SynConnectionType connectionType, SynDeviceType deviceType, int previousHandle)
        {
            if (!_active)
            {
                throw new InvalidOperationException("The API control is not active");
            }
            return SimulatedSynapticsDriver.FindDevice(previousHandle);
        }
    }

    public class SynGroupCtrl
    {
        private SynFingerPacket[] _fingers = new SynFingerPacket[0];

        public int FingerCount => _fingers.Length;

        public SynFingerPacket GetFinger(int index) => _fingers[index];

        internal void Load(SynFingerPacket[] fingers) => _fingers = fingers;
    }

    public class SynDeviceCtrl
    {
        private SimulatedSynapticsDriver.Device _device;
        private bool _acquired;

        public event _ISynDeviceCtrlEvents_OnPacketEventHandler OnPacket;

        public void Select(int handle)
        {
            _device = SimulatedSynapticsDriver.GetDevice(handle);
        }

        public void Activate()
        {
            lock (_device.Controls)
            {
                _device.Controls.Add(this);
            }
        }

        public int GetLongProperty(SynDeviceProperty property)
        {
            return _device.Properties.TryGetValue(property, out var value) ? value : 0;
        }

        public void SetLongProperty(SynDeviceProperty property, int value)
        {
            _device.Properties[property] = value;
        }

        public void Acquire(int flags)
        {
            if (!_acquired)
            {
                _acquired = true;
                _device.Acquisitions++;
            }
        }

        public void Unacquire()
        {
            if (_acquired)
            {
                _acquired = false;
                _device.Acquisitions--;
            }
        }

        public void LoadGroup(SynGroupCtrl group)
        {
            group.Load(_device.LastGroup);
        }

        internal void RaisePacket()
        {
            OnPacket?.Invoke();
        }
    }
}
