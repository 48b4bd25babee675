using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Interop;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Input.RawInput
{
    /// <summary>
    /// Receives raw input (WM_INPUT) for one kind of device in a hidden window on its own worker
    /// thread, also while the application is in the background.
    /// </summary>
    public abstract class RawInputProviderBase : DisposableBase
    {
        private const int WmInput = 0x00FF;
        private const uint RidInput = 0x10000003;
        private const uint RidiDeviceName = 0x20000007;
        private const ushort GenericDesktopUsagePage = 0x01;

        private readonly ushort _usage;
        private readonly User32Facade _user32 = new User32();
        private readonly object _lock = new object();
        private DispatcherWorkerThread _thread;
        private HwndSource _window;

        /// <param name="usage">The HID usage on the generic desktop page: 2 mouse, 4 joystick, 5 gamepad.</param>
        protected RawInputProviderBase(ushort usage)
        {
            _usage = usage;
        }

        public bool IsRegistered { get; private set; }

        public void Register()
        {
            lock (_lock)
            {
                if (IsRegistered)
                {
                    return;
                }

                _thread = new DispatcherWorkerThread(GetType().Name);
                _thread.Invoke(() =>
                {
                    _window = new HwndSource(0, 0, 0, 0, 0, GetType().Name, IntPtr.Zero);
                    _window.AddHook(WndProc);
                    RegisterDevice(User32Facade.RawInputDevice.RIDEV_INPUTSINK, _window.Handle);
                });
                IsRegistered = true;
            }
        }

        public void Unregister()
        {
            lock (_lock)
            {
                if (!IsRegistered)
                {
                    return;
                }

                _thread.Invoke(() =>
                {
                    RegisterDevice(User32Facade.RawInputDevice.RIDEV_REMOVE, IntPtr.Zero);
                    _window.Dispose();
                });
                _thread.Dispose();
                IsRegistered = false;
            }
        }

        protected abstract void OnRawInput(RawInputRecord rawInput);

        /// <summary>
        /// The device's name, or an empty string for no device.
        /// </summary>
        protected string GetDeviceName(IntPtr device)
        {
            if (device == IntPtr.Zero)
            {
                return string.Empty;
            }

            uint size = 0;
            _user32.GetRawInputDeviceInfo(device, RidiDeviceName, null, ref size);
            var name = new StringBuilder((int)size);
            _user32.GetRawInputDeviceInfo(device, RidiDeviceName, name, ref size);
            return name.ToString();
        }

        private void RegisterDevice(uint flags, IntPtr target)
        {
            var devices = new[] { new User32Facade.RawInputDevice { UsagePage = GenericDesktopUsagePage, Usage = _usage, Flags = flags, Target = target } };
            _user32.RegisterRawInputDevices(devices, 1, (uint)Marshal.SizeOf(typeof(User32Facade.RawInputDevice)));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmInput)
            {
                var headerSize = (uint)Marshal.SizeOf(typeof(RawInputHeader));
                uint size = 0;
                _user32.GetRawInputData(lParam, RidInput, IntPtr.Zero, ref size, headerSize);

                // Device data shorter than the mouse form (HID reports) is read into a buffer of at
                // least the struct's size; only its header is then of use.
                var buffer = Marshal.AllocHGlobal(Math.Max((int)size, Marshal.SizeOf(typeof(RawInputRecord))));
                try
                {
                    if (_user32.GetRawInputData(lParam, RidInput, buffer, ref size, headerSize) == size)
                    {
                        OnRawInput(Marshal.PtrToStructure<RawInputRecord>(buffer));
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            return IntPtr.Zero;
        }

        protected override void DisposeManagedResources()
        {
            Unregister();
            base.DisposeManagedResources();
        }
    }
}
