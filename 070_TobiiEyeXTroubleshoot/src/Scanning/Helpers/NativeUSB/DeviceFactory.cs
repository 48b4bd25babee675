/*
 * Builds a device node for one port of a USB hub by querying the hub driver through Win32 device
 * I/O. It opens the hub at devicePath and asks for connection information for the port given by
 * portCount. The answer decides the node type: a connected hub becomes a UsbHub addressed by its
 * own device path, and any other connected device becomes a USBDevice. A port that is empty or
 * could not be read becomes a USBDevice with no descriptor. The unmanaged buffer and the handle
 * are released before returning. Null is returned when the hub cannot be opened or a child hub's
 * name cannot be read.
 */
using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Troubleshoot.NativeWinApi;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB
{
  public static class DeviceFactory
  {
      public static Device GetDevice(Device parent, int portCount, string devicePath)
      {
          Device returnValue = null;
          int bytesReturned = -1;
          var deviceConnected = false;

          IntPtr handle = WinApi.CreateFile(
              devicePath,
              WinApi.GENERIC_WRITE,
              WinApi.FILE_SHARE_WRITE,
              IntPtr.Zero,
              WinApi.OPEN_EXISTING,
              0,
              IntPtr.Zero);

          // An invalid handle skips all of the work, and the method returns null.
          if (handle.ToInt32() != WinApi.INVALID_HANDLE_VALUE)
          {
              int nBytes = Marshal.SizeOf(typeof(WinApi.USB_NODE_CONNECTION_INFORMATION_EX));

              IntPtr ptrNodeConnection = Marshal.AllocHGlobal(nBytes);

              WinApi.USB_NODE_CONNECTION_INFORMATION_EX nodeConnection = new WinApi.USB_NODE_CONNECTION_INFORMATION_EX();
              // The same buffer serves as input, carrying the port index, and as output for the
              // driver's reply.
              nodeConnection.ConnectionIndex = portCount;
              
              Marshal.StructureToPtr(nodeConnection, ptrNodeConnection, true);

              if (WinApi.DeviceIoControl(handle, WinApi.IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, ptrNodeConnection, nBytes, ptrNodeConnection, nBytes, out bytesReturned, IntPtr.Zero))
              {
                  nodeConnection = (WinApi.USB_NODE_CONNECTION_INFORMATION_EX)Marshal.PtrToStructure(ptrNodeConnection, typeof(WinApi.USB_NODE_CONNECTION_INFORMATION_EX));
                  // If the IOCTL fails, deviceConnected stays false and the port is treated below
                  // as not connected.
                  deviceConnected = (nodeConnection.ConnectionStatus == WinApi.USB_CONNECTION_STATUS.DeviceConnected);
              }

              if (deviceConnected)
              {
                  if (nodeConnection.DeviceDescriptor.bDeviceClass == WinApi.UsbDeviceClass.HubDevice)
                  {
                      // The buffer is reallocated at the size of the name structure, because the
                      // second IOCTL reads and writes that layout.
                      nBytes = Marshal.SizeOf(typeof(WinApi.USB_NODE_CONNECTION_NAME));
                      Marshal.FreeHGlobal(ptrNodeConnection);
                      ptrNodeConnection = Marshal.AllocHGlobal(nBytes);
                      Marshal.StructureToPtr(nodeConnection, ptrNodeConnection, true);

                      if (WinApi.DeviceIoControl(handle, WinApi.IOCTL_USB_GET_NODE_CONNECTION_NAME, ptrNodeConnection, nBytes, ptrNodeConnection, nBytes, out bytesReturned, IntPtr.Zero))
                      {
                          var nodeConName = (WinApi.USB_NODE_CONNECTION_NAME)Marshal.PtrToStructure(ptrNodeConnection, typeof(WinApi.USB_NODE_CONNECTION_NAME));
                          // Prefixes the hub name returned by the driver with \\?\ to form a Win32
                          // device path for the child hub.
                          var strDevPath = "\\\\?\\" + nodeConName.NodeName;

                          returnValue = new UsbHub(parent, nodeConnection.DeviceDescriptor, strDevPath);
                          returnValue.NodeConnectionInfo = nodeConnection;
                          returnValue.AdapterNumber = nodeConnection.ConnectionIndex;
                      }
                  }
                  else
                  {
                      //not a hub so create normal device
                      returnValue = new USBDevice(parent, nodeConnection.DeviceDescriptor, portCount, devicePath);
                      returnValue.NodeConnectionInfo = nodeConnection;
                      returnValue.AdapterNumber = nodeConnection.ConnectionIndex;
                  }
              }
              else
              {
                  // Port not connected, or its information could not be read: a device with no
                  // descriptor is created, still carrying the raw connection info.
                  returnValue = new USBDevice(parent, null, portCount);
                  returnValue.NodeConnectionInfo = nodeConnection;
              }

              Marshal.FreeHGlobal(ptrNodeConnection);
              WinApi.CloseHandle(handle);
          }

          return returnValue;
      }
  }
}
