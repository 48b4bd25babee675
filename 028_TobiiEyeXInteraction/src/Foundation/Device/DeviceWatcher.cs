/*
 * Watches Windows for device interface arrivals and removals and republishes them as DeviceChanged
 * events. The first handler added creates a WndProcMessagesHandler and registers its window handle
 * with RegisterDeviceNotification for every interface class. Removing the last handler, or
 * finalization, disposes that handler and unregisters. Incoming WM_DEVICECHANGE messages are
 * reduced to arrival and remove-complete events for device interfaces, decoded from the
 * DEV_BROADCAST_DEVICEINTERFACE buffer and raised to subscribers. Adding and removing handlers is
 * serialized by one lock; raising the event is not.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.WindowsAdapter.Core;

namespace Tobii.EyeX.Interaction.Foundation.Device
{
    public class DeviceWatcher : IDeviceWatcher
    {
        /// <summary>
        /// Guards the handler list and the register/unregister pair, so concurrent add and remove
        /// calls cannot create or tear down the registration twice.
        /// </summary>
        private readonly object _subscriptionLock = new object();
        /// <summary>
        /// Backing delegate of DeviceChanged; it is null exactly when no handlers are attached, and
        /// that is what triggers unregistration.
        /// </summary>
        private EventHandler<DeviceChangedEventArgs> _deviceChangedEvent;
        private WndProcMessagesHandler _messagesHandler;
        /// <summary>
        /// Handle returned by RegisterDeviceNotification; IntPtr.Zero when not registered or when
        /// registration failed.
        /// </summary>
        private IntPtr _deviceEventHandle;

        public event EventHandler<DeviceChangedEventArgs> DeviceChanged
        {
            add
            {
                lock (_subscriptionLock)
                {
                    _deviceChangedEvent += value;
                    // Runs on every add but does nothing once a messages handler exists, so only
                    // the first subscriber registers.
                    TrySubscribeForEvents();
                }
            }

            remove
            {
                lock (_subscriptionLock)
                {
                    _deviceChangedEvent -= value;
                    // Unregisters only when no handlers remain; removing a handler that was never
                    // added also reaches this point if the list is empty.
                    if (_deviceChangedEvent == null)
                    {
                        TryUnsubscribeFromEvents();
                    }
                }
            }
        }

        /// <summary>
        /// If the watcher is collected while handlers are still attached, the finalizer releases
        /// the messages handler and the notification registration.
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

            _messagesHandler = new WndProcMessagesHandler();

            _messagesHandler.MessageReceived += MessagesHandlerOnMessageReceived;

            // The filter only names the device interface type; the class GUID is left unset
            // because the ALL_INTERFACE_CLASSES flag makes Windows ignore it.
            var deviceInterfaceType = new Win32Interop.DEV_BROADCAST_DEVICEINTERFACE
            {
                dbcc_size = Marshal.SizeOf(typeof(Win32Interop.DEV_BROADCAST_DEVICEINTERFACE)),
                dbcc_devicetype = (int) Win32Interop.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE
            };

            // Unicode layout: three Int32 fields, 16 GUID bytes and 256 two-byte chars, so 12 + 16
            // + 512 = 540 bytes are allocated.
            int size = Marshal.SizeOf(deviceInterfaceType);
            IntPtr pStruct = Marshal.AllocHGlobal(size);

            try
            {
                Marshal.StructureToPtr(deviceInterfaceType, pStruct, true);
                // Notifications are sent to the messages handler's window, which passes them back
                // through MessageReceived.
                _deviceEventHandle = Win32Interop.RegisterDeviceNotification(_messagesHandler.Handle, pStruct, (int) Win32Interop.DEVICE_NOTIFY.DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                // A failure is only logged; _messagesHandler stays set, so later adds do not retry
                // until every handler has been removed.
                if (_deviceEventHandle == IntPtr.Zero)
                {
                    this.LogWarning("Not successfull call to RegisterDeviceNotification in TrySubscribeForEvents");
                }
            }
            finally
            {
                Marshal.FreeHGlobal(pStruct);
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

            // The unregister call is skipped when registration had failed and left a zero handle.
            if (_deviceEventHandle != IntPtr.Zero)
            {
                if (!Win32Interop.UnregisterDeviceNotification(_deviceEventHandle))
                {
                    this.LogWarning("Not successfull call to UnregisterDeviceNotification in TryUnsubscribeFromEvents");
                }
            }

            // Cleared on every path, so a later subscribe starts from a fresh state even if
            // UnregisterDeviceNotification failed.
            _deviceEventHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Decodes one window message. Anything other than a WM_DEVICECHANGE arrival or
        /// remove-complete for a device interface is dropped silently.
        /// </summary>
        private void MessagesHandlerOnMessageReceived(Message message)
        {
            if (message.Msg != Win32Interop.WM_DEVICECHANGE)
            {
                return;
            }

            var eventType = DeviceChangedEventType.None;
            // WParam carries the event code, for example 0x8000 for arrival and 0x8004 for remove
            // complete. Query-remove, remove-pending, custom and other codes leave eventType at
            // None.
            switch (message.WParam.ToInt32())
            {
                case (int) Win32Interop.DBTDEVICE.DBT_DEVICEARRIVAL:
                    eventType = DeviceChangedEventType.Arrival;
                    break;

                case (int) Win32Interop.DBTDEVICE.DBT_DEVICEREMOVECOMPLETE:
                    eventType = DeviceChangedEventType.RemoveComplete;
                    break;
            }

            if (eventType == DeviceChangedEventType.None)
            {
                return;
            }

            // Offset 4 is dbcc_devicetype, the Int32 after dbcc_size. It is checked before the
            // full struct is read, so volume, port and other broadcast layouts are never
            // marshalled as an interface record.
            if (Marshal.ReadInt32(message.LParam, 4) != (int) Win32Interop.DBTDEVTYP.DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }

            var hdevice = (Win32Interop.DEV_BROADCAST_DEVICEINTERFACE)Marshal.PtrToStructure(message.LParam, typeof(Win32Interop.DEV_BROADCAST_DEVICEINTERFACE));
            // dbcc_name is a fixed 256-char buffer; the characters before the first NUL form the
            // name. For example, A, B, NUL, ... gives "AB", and a buffer with no NUL yields all
            // 256 characters.
            var deviceName = new string(hdevice.dbcc_name.TakeWhile(t => t != '\0').ToArray());
            // Builds the Guid from the 16 raw bytes in the byte order of the Guid(byte[])
            // constructor.
            var deviceClassGuid = new Guid(hdevice.dbcc_classguid);

            var args = new DeviceChangedEventArgs(eventType, deviceClassGuid, deviceName);
            this.LogDebug($"Invoking {nameof(DeviceChanged)} event with arguments: {args}");

            // Raised outside _subscriptionLock, on the thread that delivers the handler's
            // messages; the null-conditional call reads the delegate once.
            _deviceChangedEvent?.Invoke(this, args);
        }

        internal class Win32Interop
        {
            public const Int32 WM_DEVICECHANGE = 0x0219;

            [DllImport("user32.dll", SetLastError = true)]
            public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr notificationFilter, Int32 flags);

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool UnregisterDeviceNotification(IntPtr hHandle);

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct DEV_BROADCAST_DEVICEINTERFACE
            {
                public Int32 dbcc_size;

                public Int32 dbcc_devicetype;

                public Int32 dbcc_reserved;

                /// <summary>
                /// Class GUID held as 16 inline bytes and converted to a Guid after marshalling.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
                public Byte[] dbcc_classguid;

                /// <summary>
                /// Inline UTF-16 buffer (CharSet.Unicode) holding the NUL-terminated device name.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
                public Char[] dbcc_name;
            }

            [Flags]
            public enum DEVICE_NOTIFY : uint
            {
                DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000,
                DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001,
                DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004
            }

            public enum DBTDEVICE : uint
            {
                /// <summary>
                /// A device or piece of media has been inserted and is now available. 
                /// </summary>
                DBT_DEVICEARRIVAL = 0x8000,
                /// <summary>
                /// Permission is requested to remove a device or piece of media. Any application can deny this request and cancel the removal. 
                /// </summary>
                DBT_DEVICEQUERYREMOVE = 0x8001,
                /// <summary>
                /// The request to remove a device or piece of media has been canceled.
                /// </summary>
                DBT_DEVICEQUERYREMOVEFAILED = 0x8002,
                /// <summary>
                /// A device or piece of media is being removed and is no longer available. 
                /// </summary>
                DBT_DEVICEREMOVEPENDING = 0x8003,
                /// <summary>
                /// A device or piece of media has been removed. 
                /// </summary>
                DBT_DEVICEREMOVECOMPLETE = 0x8004,
                /// <summary>
                /// A device-specific event has occurred.
                /// </summary>
                DBT_DEVICETYPESPECIFIC = 0x8005,
                /// <summary>
                /// A custom event has occurred.
                /// </summary>
                DBT_CUSTOMEVENT = 0x8006
            }

            public enum DBTDEVTYP : uint
            {
                /// <summary>
                /// OEM- or IHV-defined device type.
                /// </summary>
                DBT_DEVTYP_OEM = 0x00000000,
                /// <summary>
                /// Devnode number.
                /// </summary>
                DBT_DEVTYP_DEVNODE = 0x00000001,
                /// <summary>
                /// Logical volume.
                /// </summary>
                DBT_DEVTYP_VOLUME = 0x00000002,
                /// <summary>
                /// Serial, parallel.
                /// </summary>
                DBT_DEVTYP_PORT = 0x00000003,
                /// <summary>
                /// Network resource.
                /// </summary>
                DBT_DEVTYP_NET = 0x00000004,
                /// <summary>
                /// Device interface class.
                /// </summary>
                DBT_DEVTYP_DEVICEINTERFACE = 0x00000005,
                /// <summary>
                /// File system handle.
                /// </summary>
                DBT_DEVTYP_HANDLE = 0x00000006,
            }
        }
    }
}
