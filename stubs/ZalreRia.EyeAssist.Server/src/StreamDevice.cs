// Part of the replacement for the EyeAssist server program: the eye tracker as the server reaches it, through
// the stream library (here its stand-in, stubs/Tobii.StreamEngine). Opens the first tracker listed, watches its
// connection on a thread of its own and runs the 2D calibration calls.
using System;
using System.Collections.Generic;
using System.Threading;
using Tobii.StreamEngine;

namespace ZalreRia.EyeAssist.Server
{
    public sealed class StreamDevice : IDisposable
    {
        private readonly IntPtr _api;
        private readonly IntPtr _device;
        private readonly Thread _thread;
        private volatile bool _stopping;

        private StreamDevice(IntPtr api, IntPtr device, tobii_device_info_t info)
        {
            _api = api;
            _device = device;
            Info = info;
            IsConnected = true;
            _thread = new Thread(WatchConnection) { IsBackground = true, Name = "Eye tracker connection" };
            _thread.Start();
        }

        /// <summary>Raised with false when the tracker is lost and with true when it is back.</summary>
        public event Action<bool> ConnectionChanged;

        public bool IsConnected { get; private set; }

        public tobii_device_info_t Info { get; private set; }

        /// <summary>The first tracker listed, or null when none is connected.</summary>
        public static StreamDevice Open()
        {
            IntPtr api;
            if (Interop.tobii_api_create(out api, null) != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                return null;
            }

            List<string> urls;
            IntPtr device;
            if (Interop.tobii_enumerate_local_device_urls(api, out urls) != tobii_error_t.TOBII_ERROR_NO_ERROR || urls.Count == 0
                || Interop.tobii_device_create(api, urls[0], tobii_field_of_use_t.TOBII_FIELD_OF_USE_INTERACTIVE, out device) != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Interop.tobii_api_destroy(api);
                return null;
            }

            tobii_device_info_t info;
            Interop.tobii_get_device_info(device, out info);
            return new StreamDevice(api, device, info);
        }

        /// <summary>
        /// Calibrates at the given points (normalized to the display) and applies the result; false when
        /// the tracker could not make a calibration.
        /// </summary>
        public bool Calibrate(IEnumerable<KeyValuePair<float, float>> points)
        {
            if (Interop.tobii_calibration_start(_device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH) != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                return false;
            }

            try
            {
                Interop.tobii_calibration_clear(_device);
                foreach (var point in points)
                {
                    if (Interop.tobii_calibration_collect_data_2d(_device, point.Key, point.Value) != tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        return false;
                    }
                }

                return Interop.tobii_calibration_compute_and_apply(_device) == tobii_error_t.TOBII_ERROR_NO_ERROR;
            }
            finally
            {
                Interop.tobii_calibration_stop(_device);
            }
        }

        public void Dispose()
        {
            _stopping = true;
            _thread.Join();
            Interop.tobii_device_destroy(_device);
            Interop.tobii_api_destroy(_api);
        }

        private void WatchConnection()
        {
            while (!_stopping)
            {
                var result = Interop.tobii_wait_for_callbacks(new[] { _device });
                if (result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    SetConnected(false);
                    Thread.Sleep(500);
                    if (Interop.tobii_device_reconnect(_device) == tobii_error_t.TOBII_ERROR_NO_ERROR)
                    {
                        SetConnected(true);
                    }
                }
                else
                {
                    SetConnected(true);
                    Interop.tobii_device_process_callbacks(_device);
                }
            }
        }

        private void SetConnected(bool connected)
        {
            if (IsConnected == connected)
            {
                return;
            }

            IsConnected = connected;
            var handler = ConnectionChanged;
            if (handler != null)
            {
                handler(connected);
            }
        }
    }
}
