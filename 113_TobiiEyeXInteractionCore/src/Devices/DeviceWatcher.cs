/*
 * Turns Windows WM_DEVICECHANGE broadcasts into DeviceChanged events for device interface arrivals
 * and completed removals. Registration is lazy. The first subscriber creates a message window and
 * registers it for notifications on all interface classes. Removing the last subscriber, or
 * finalization, disposes the window and unregisters it. Adding and removing handlers share one
 * lock, so the window and the notification handle are created and torn down together. Each
 * incoming message is filtered by message, event code and broadcast type. The broadcast structure
 * is then read from LParam, and its name and class GUID are passed to subscribers.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Devices
{
    public class DeviceWatcher: IDeviceWatcher
    {
        /// <summary>
        /// Backing delegate for the custom event accessors; when it becomes null there are no
        /// subscribers left, which is the signal to tear down.
        /// </summary>
        private EventHandler<DeviceChangedEventArgs> _deviceChangedEvent;
        private readonly object _subscriptionLock = new object();

        private WndProcMessagesHandler _messagesHandler;
        /// <summary>
        /// Handle returned by RegisterDeviceNotification; IntPtr.Zero when not registered or when
        /// registration failed.
        /// </summary>
        private IntPtr _deviceEventHandle;

        internal class Win32Interop
        {
            public enum DBTDEVICE : uint
            {
                DBT_DEVICEARRIVAL = 0x8000, // system detected a new device        
                DBT_DEVICEQUERYREMOVE = 0x8001, // wants to remove, may fail
                DBT_DEVICEQUERYREMOVEFAILED = 0x8002, // removal aborted        
                DBT_DEVICEREMOVEPENDING = 0x8003, // about to remove, still avail.
                DBT_DEVICEREMOVECOMPLETE = 0x8004, // device is gone        
                DBT_DEVICETYPESPECIFIC = 0x8005, // type specific event        
                DBT_CUSTOMEVENT = 0x8006, // user-defined event
            }

            public enum DBTDEVTYP : uint
            {
                DBT_DEVTYP_OEM = 0x00000000, // oem-defined device type      
                DBT_DEVTYP_DEVNODE = 0x00000001, // devnode number      
                DBT_DEVTYP_VOLUME = 0x00000002, // logical volume      
                DBT_DEVTYP_PORT = 0x00000003, // serial, parallel    
                DBT_DEVTYP_NET = 0x00000004, // network resource    
                DBT_DEVTYP_DEVICEINTERFACE = 0x00000005, // device interface class
                DBT_DEVTYP_HANDLE = 0x00000006, // file system handle
            }

            [Flags]
            public enum DEVICE_NOTIFY : uint
            {
                DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,
                DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001,
                DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004
            }

            /// <summary>
            /// The sequential layout mirrors the Win32 header: size, device type and reserved int
            /// fields, then a 16-byte class GUID, then a name buffer fixed here at 256 characters.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct DEV_BROADCAST_DEVICEINTERFACE
            {
                public int dbcc_size;
                public int dbcc_devicetype;
                public int dbcc_reserved;
                [MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 16)]
                public byte[] dbcc_classguid;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
                public char[] dbcc_name;
            }

            /// <summary>
            /// Windows message number of WM_DEVICECHANGE (0x0219).
            /// </summary>
            public const int WM_DEVICECHANGE = 537;

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, int flags);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool UnregisterDeviceNotification(IntPtr hHandle);
        }

        public DeviceWatcher()
        {
        }

        public event EventHandler<DeviceChangedEventArgs> DeviceChanged
        {
            add
            {
                lock (_subscriptionLock)
                {
                    _deviceChangedEvent += value;
                    // This runs on every add, but after the first subscriber it returns at once
                    // because the handler window already exists.
                    TrySubscribeForEvents();
                }
            }
            remove
            {
                lock (_subscriptionLock)
                {
                    _deviceChangedEvent -= value;
                    // Teardown happens only when the last handler has been removed, leaving the
                    // delegate null.
                    if (_deviceChangedEvent == null)
                    {
                        TryUnsubscribeFromEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Releases the window and the notification handle if handlers were never removed before
        /// the object was collected.
        /// </summary>
        ~DeviceWatcher()
        {
            lock (_subscriptionLock)
            {
                TryUnsubscribeFromEvents();
            }
        }

        private void TrySubscribeForEvents()
        {
            if (_messagesHandler != null)
            {
                return;
            }

            // The window's handle becomes the recipient of the device notifications registered
            // below.
            _messagesHandler = new WndProcMessagesHandler();
            _messagesHandler.MessageReceived += MessagesHandlerOnMessageReceived;
            var deviceDataInterface = new Win32Interop.DEV_BROADCAST_DEVICEINTERFACE();
            // dbcc_size has to carry the marshaled size of the structure, which includes the GUID
            // array and the 256-character name buffer.
            var intSize = Marshal.SizeOf(deviceDataInterface);
            deviceDataInterface.dbcc_size = intSize;
            deviceDataInterface.dbcc_devicetype = (int)Win32Interop.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE;
            // The filter is needed only for the duration of the registration call, so it is freed
            // in the finally block whether the call succeeds or throws.
            var deviceDataInterfacePtr = Marshal.AllocHGlobal(intSize);
            try
            {
                Marshal.StructureToPtr(deviceDataInterface, deviceDataInterfacePtr, true);
                // With DEVICE_NOTIFY_ALL_INTERFACE_CLASSES, the filter's class GUID is ignored and
                // every interface class is reported. The zero window-handle flag tells the API
                // that the recipient is a window.
                _deviceEventHandle = Win32Interop.RegisterDeviceNotification(_messagesHandler.Handle, deviceDataInterfacePtr, (int)Win32Interop.DEVICE_NOTIFY.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                // A failed registration is only logged. The handler window stays in place, so
                // later adds do not retry until every handler has been removed.
                if (_deviceEventHandle == IntPtr.Zero)
                {
                    this.LogWarning("Not successfull call to RegisterDeviceNotification in TrySubscribeForEvents");
                }
            }
            finally
            {
                Marshal.FreeHGlobal(deviceDataInterfacePtr);
            }
        }

        private void TryUnsubscribeFromEvents()
        {
            if (_messagesHandler == null)
            {
                return;
            }

            _messagesHandler.MessageReceived -= MessagesHandlerOnMessageReceived;
            _messagesHandler.Dispose();
            _messagesHandler = null;

            if (_deviceEventHandle != IntPtr.Zero && !Win32Interop.UnregisterDeviceNotification(_deviceEventHandle))
            {
                this.LogWarning("Not successfull call to UnregisterDeviceNotification in TryUnsubscribeFromEvents");
            }

            // Resetting the handle lets a later first subscriber start from a clean state.
            _deviceEventHandle = IntPtr.Zero;
        }

        private void MessagesHandlerOnMessageReceived(Message message)
        {
            if (message.Msg != Win32Interop.WM_DEVICECHANGE)
            {
                return;
            }

            // Any other wParam code, such as query-remove or remove-pending, stays None and the
            // message is dropped.
            var eventType = DeviceChangedEventType.None;
            var wParam = (int)message.WParam;
            switch (wParam)
            {
                case (int)Win32Interop.DBTDEVICE.DBT_DEVICEARRIVAL:
                    eventType = DeviceChangedEventType.Arrival;
                    break;
                case (int)Win32Interop.DBTDEVICE.DBT_DEVICEREMOVECOMPLETE:
                    eventType = DeviceChangedEventType.RemoveComplete;
                    break;
                default:
                    break;
            }

            if (eventType == DeviceChangedEventType.None)
            {
                return;
            }

            // Offset 4 is dbcc_devicetype, right after the 4-byte dbcc_size. It is read on its own
            // first because other broadcast types have different layouts and must not be marshaled
            // as a device interface.
            var dataDeviceType = Marshal.ReadInt32(message.LParam, 4);
            if (dataDeviceType != (int)Win32Interop.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return; // we're not interested in other device types so we do early exit
            }

            var deviceDataInterface = (Win32Interop.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(message.LParam, typeof(Win32Interop.DEV_BROADCAST_DEVICEINTERFACE));
            // The name buffer is zero-terminated, so only the characters before the first NUL are
            // kept.
            var deviceName = new string(deviceDataInterface.dbcc_name.TakeWhile(t => t != '\0').ToArray());
            // The 16 raw bytes of dbcc_classguid are turned directly into the class GUID.
            var classGuid = new Guid(deviceDataInterface.dbcc_classguid);
            var args = new DeviceChangedEventArgs(eventType, classGuid, deviceName);
            this.LogDebug($"Invoking {nameof(DeviceChanged)} event with arguments: {args}");
            _deviceChangedEvent?.Invoke(this, args);
        }
    }
}
