// Part of the replacement for the Tec server program: the eye tracker as the server reaches it, through the
// stream library (here its stand-in, stubs/Tobii.StreamEngine). Opens the first tracker listed, reads its gaze
// point and gaze data streams on a thread of its own, and runs the 2D calibration calls.
using System;
using System.Threading;
using Tobii.StreamEngine;

namespace Tobii.QuavaRia.Server
{
    public sealed class StreamDevice : IDisposable
    {
        private readonly IntPtr _api;
        private readonly IntPtr _device;
        private readonly Thread _thread;
        private readonly tobii_gaze_point_callback_t _gazePointCallback;
        private readonly tobii_gaze_data_callback_t _gazeDataCallback;
        private volatile bool _stopping;

        private StreamDevice(IntPtr api, IntPtr device, tobii_device_info_t info)
        {
            _api = api;
            _device = device;
            Info = info;
            _gazePointCallback = (ref tobii_gaze_point_t point, IntPtr user) =>
            {
                var handler = GazePoint;
                if (handler != null && point.validity == tobii_validity_t.TOBII_VALIDITY_VALID) handler(point);
            };
            _gazeDataCallback = (ref tobii_gaze_data_t data, IntPtr user) =>
            {
                var handler = GazeData;
                if (handler != null) handler(data);
            };
            Check(Interop.tobii_gaze_point_subscribe(_device, _gazePointCallback, 0), "gaze point subscription");
            Check(Interop.tobii_gaze_data_subscribe(_device, _gazeDataCallback, 0), "gaze data subscription");
            IsConnected = true;
            _thread = new Thread(ProcessCallbacks) { IsBackground = true, Name = "Eye tracker callbacks" };
            _thread.Start();
        }

        /// <summary>A valid gaze point, normalized to the display (0..1).</summary>
        public event Action<tobii_gaze_point_t> GazePoint;

        public event Action<tobii_gaze_data_t> GazeData;

        /// <summary>Raised with false when the tracker is lost and with true when it is back.</summary>
        public event Action<bool> ConnectionChanged;

        public bool IsConnected { get; private set; }

        public tobii_device_info_t Info { get; private set; }

        /// <summary>The first tracker listed, or null when none is connected.</summary>
        public static StreamDevice Open()
        {
            IntPtr api;
            Check(Interop.tobii_api_create(out api, null), "api creation");
            System.Collections.Generic.List<string> urls;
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

        public tobii_display_area_t DisplayArea
        {
            get
            {
                tobii_display_area_t area;
                Check(Interop.tobii_get_display_area(_device, out area), "display area");
                return area;
            }
        }

        /// <summary>Places the display: its size and sideways offset, mounted as the tracker reports.</summary>
        public void SetDisplay(float widthMm, float heightMm, float offsetXMm)
        {
            tobii_geometry_mounting_t mounting;
            Check(Interop.tobii_get_geometry_mounting(_device, out mounting), "geometry mounting");
            var area = default(tobii_display_area_t);
            Check(Interop.tobii_calculate_display_area_basic(_api, widthMm, heightMm, offsetXMm, ref mounting, ref area), "display area calculation");
            Check(Interop.tobii_set_display_area(_device, ref area), "display area");
        }

        public void StartCalibration(bool clear)
        {
            Check(Interop.tobii_calibration_start(_device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH), "calibration start");
            if (clear) Check(Interop.tobii_calibration_clear(_device), "calibration clear");
        }

        public void CollectCalibrationPoint(float x, float y)
        {
            Check(Interop.tobii_calibration_collect_data_2d(_device, x, y), "calibration data collection");
        }

        public void DiscardCalibrationPoint(float x, float y)
        {
            Check(Interop.tobii_calibration_discard_data_2d(_device, x, y), "calibration data removal");
        }

        /// <summary>False when the collected data do not make a calibration.</summary>
        public bool ComputeAndApplyCalibration()
        {
            return Interop.tobii_calibration_compute_and_apply(_device) == tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public void StopCalibration()
        {
            Interop.tobii_calibration_stop(_device);
        }

        /// <summary>The calibration in use, or null when there is none.</summary>
        public byte[] RetrieveCalibration()
        {
            byte[] calibration;
            return Interop.tobii_calibration_retrieve(_device, out calibration) == tobii_error_t.TOBII_ERROR_NO_ERROR ? calibration : null;
        }

        public void ApplyCalibration(byte[] calibration)
        {
            Check(Interop.tobii_calibration_apply(_device, calibration), "calibration apply");
        }

        public void Dispose()
        {
            _stopping = true;
            _thread.Join();
            Interop.tobii_device_destroy(_device);
            Interop.tobii_api_destroy(_api);
        }

        private void ProcessCallbacks()
        {
            while (!_stopping)
            {
                var result = Interop.tobii_wait_for_callbacks(new[] { _device });
                if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    SetConnected(true);
                    Interop.tobii_device_process_callbacks(_device);
                }
                else if (result == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    SetConnected(false);
                    Thread.Sleep(500);
                    Interop.tobii_device_reconnect(_device);
                }
            }
        }

        private void SetConnected(bool connected)
        {
            var handler = ConnectionChanged;
            if (IsConnected != connected)
            {
                IsConnected = connected;
                if (handler != null) handler(connected);
            }
        }

        private static void Check(tobii_error_t result, string what)
        {
            if (result != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                throw new InvalidOperationException(string.Format("The eye tracker's {0} failed: {1}.", what, result));
            }
        }
    }
}
