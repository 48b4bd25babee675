/*
 * Wraps the native gaze library's process-wide calls: reading its version, finding attached
 * trackers and setting up logging. Each call passes a ref error code to the native function, and a
 * non-Ok value becomes an EyeTrackerException, thrown either here or by the base class's
 * ThrowOnError. GetConnectedEyeTrackers gives the native side one pinned byte buffer, then splits
 * the zero-terminated URL strings written into it into Uri values.
 */
using System;
using System.Collections.Generic;
using Tobii.Gaze.Core.Internal;
using Tobii.Gaze.Core.Internal.DataTypes;

namespace Tobii.Gaze.Core
{
    public sealed class EyeTrackerCoreLibrary : TobiiLibrary, IEyeTrackerCoreLibrary
    {
        public override string LibraryVersion()
        {
            return MarshalingHelper.GetZeroTerminatedUtf8String(NativeMethods.tobiigaze_get_version());
        }

        [Obsolete("Use GetConnectedEyeTrackers instead.")]
        public IEnumerable<DeviceInfo> ListUsbEyeTrackers()
        {
            uint actualeyetrackercount = 0;
            const uint maxeyetrackers = 64;
            uint errorCode = 0;
            // The native call fills at most maxeyetrackers entries of this array and reports how
            // many it used in actualeyetrackercount.
            var trackers = new InternalUsbDeviceInfo[maxeyetrackers];

            NativeMethods.tobiigaze_list_usb_eye_trackers(trackers, maxeyetrackers, ref actualeyetrackercount,
                                                          ref errorCode);
            if (errorCode != (int) ErrorCode.Ok)
            {
                throw new EyeTrackerException(ErrorMessage.ConvertToErrorCode(errorCode));
            }

            var list = new List<DeviceInfo>();

            var tmp = Convert.ToInt32(actualeyetrackercount); // Live with the fact that a user may have max 2^32 eye trackers connected

            for (var i = 0; i < tmp; i++)
                list.Add(new DeviceInfo(trackers[i]));

            return list;
        }

        public IList<Uri> GetConnectedEyeTrackers()
        {
            // 256 bytes for each of 8 URLs gives a 2048-byte buffer.
            var buffer = new byte[MaxUrlLength*MaxEyeTrackerCount];
            unsafe
            {
                // Pinning keeps the array from moving while the native side writes through the raw
                // pointer.
                fixed (byte* bufferPtr = buffer)
                {
                    uint errorCode = 0;
                    NativeMethods.tobiigaze_get_connected_eye_trackers(new IntPtr(bufferPtr), (uint) buffer.Length,
                                                                       ref errorCode);
                    ThrowOnError(ErrorMessage.ConvertToErrorCode(errorCode));
                }
            }
            var urls = new List<Uri>();
            // URLs lie back to back, each ending in a zero byte, and an empty string ends the
            // list. For "ab\0c\0\0" the offsets visited are 0 and 3, and the zero at offset 5
            // stops the loop. Uri throws UriFormatException on a string it cannot parse.
            for (var offset = 0; buffer[offset] != '\0'; offset += MarshalingHelper.GetZeroTerminatedLength(buffer, offset) + 1)
            {
                var urlString = MarshalingHelper.GetZeroTerminatedUtf8String(buffer, offset);
                urls.Add(new Uri(urlString));
            }
            return urls;
        }

        protected override int DoSetLogging(string fileName, LogLevel logLevel)
        {
            uint errorCode = 0;
            NativeMethods.tobiigaze_set_logging(fileName, logLevel, ref errorCode);

            // The raw code is returned unchecked; SetLogging in the base class converts it and
            // throws.
            return (int) errorCode;
        }

        private const int MaxUrlLength = 256;
        private const int MaxEyeTrackerCount = 8;
    }
}
