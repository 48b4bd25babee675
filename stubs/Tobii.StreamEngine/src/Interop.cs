// Stands in for the stream library binding's public class Interop (the tobii_* calls into the native stream
// library). The calls reach the one simulated tracker of SimulatedEyeTracker instead of a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Tobii.StreamEngine.Simulation;
using static Tobii.StreamEngine.Simulation.SimulatedEyeTracker;

namespace Tobii.StreamEngine
{
    public static class Interop
    {
        /// <summary>Longest time tobii_wait_for_callbacks blocks when no sample arrives.</summary>
        private const int WaitTimeoutMs = 200;

        public static tobii_error_t tobii_api_create(out IntPtr api, tobii_custom_log_t custom_log)
        {
            api = NewHandle();
            lock (Sync) Apis.Add(api, custom_log);
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_api_destroy(IntPtr api)
        {
            lock (Sync) return Apis.Remove(api) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
        }

        public static string tobii_error_message(tobii_error_t error) => error.ToString();

        public static tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, out List<string> urls) =>
            tobii_enumerate_local_device_urls_ex(api, out urls, uint.MaxValue);

        /// <summary>The simulated tracker belongs to every device generation.</summary>
        public static tobii_error_t tobii_enumerate_local_device_urls_ex(IntPtr api, out List<string> urls, uint device_generations)
        {
            urls = new List<string>();
            lock (Sync)
            {
                if (!Apis.ContainsKey(api)) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                if (Connected && device_generations != 0) urls.Add(Url);
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_create(IntPtr api, string url, tobii_field_of_use_t field_of_use, out IntPtr device) =>
            tobii_device_create_ex(api, url, field_of_use, null, null, out device);

        /// <summary>
        /// The simulated tracker holds no certificate to verify a licence's signature, so every key given is
        /// reported as tampered; the device opens with no licensed features, as it does without keys.
        /// </summary>
        public static tobii_error_t tobii_device_create_ex(IntPtr api, string url, tobii_field_of_use_t field_of_use,
            string[] license_keys, List<tobii_license_validation_result_t> license_results, out IntPtr device)
        {
            device = IntPtr.Zero;
            if (license_keys != null && license_results != null)
            {
                license_results.AddRange(license_keys.Select(k => tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_TAMPERED));
            }
            lock (Sync)
            {
                if (!Apis.ContainsKey(api) || url == null) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                if (!Connected || url != Url) return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                device = NewHandle();
                Devices.Add(device, new Device());
                StartSampleFile();
            }
            Log(tobii_log_level_t.TOBII_LOG_LEVEL_INFO, "Connected to " + url);
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_destroy(IntPtr device)
        {
            lock (Sync)
            {
                if (!Devices.Remove(device)) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                Monitor.PulseAll(Sync);
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_reconnect(IntPtr device) =>
            WithDevice(device, d => tobii_error_t.TOBII_ERROR_NO_ERROR);

        public static tobii_error_t tobii_update_timesync(IntPtr device) =>
            WithDevice(device, d => tobii_error_t.TOBII_ERROR_NO_ERROR);

        public static tobii_error_t tobii_wait_for_callbacks(IntPtr engine, IntPtr[] devices) => tobii_wait_for_callbacks(devices);

        /// <summary>Blocks until a sample waits for one of the devices, or for WaitTimeoutMs.</summary>
        public static tobii_error_t tobii_wait_for_callbacks(IntPtr[] devices)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(WaitTimeoutMs);
            lock (Sync)
            {
                while (true)
                {
                    if (devices == null || devices.Length == 0 || !devices.All(Devices.ContainsKey)) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                    if (!Connected) return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                    if (devices.Any(d => Devices[d].Pending.Count > 0)) return tobii_error_t.TOBII_ERROR_NO_ERROR;
                    var remaining = deadline - DateTime.UtcNow;
                    if (remaining <= TimeSpan.Zero) return tobii_error_t.TOBII_ERROR_TIMED_OUT;
                    Monitor.Wait(Sync, remaining);
                }
            }
        }

        /// <summary>Delivers the device's waiting samples to its subscribed callbacks on the calling thread.</summary>
        public static tobii_error_t tobii_device_process_callbacks(IntPtr device)
        {
            Device d;
            List<KeyValuePair<string, Action<Delegate, IntPtr>>> samples;
            lock (Sync)
            {
                if (!Devices.TryGetValue(device, out d)) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                if (!Connected) return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                if (d.InCallbacks) return tobii_error_t.TOBII_ERROR_CALLBACK_IN_PROGRESS;
                samples = d.Pending.ToList();
                d.Pending.Clear();
                d.InCallbacks = true;
            }
            try
            {
                foreach (var sample in samples)
                {
                    KeyValuePair<Delegate, IntPtr> subscription;
                    bool subscribed;
                    lock (Sync) subscribed = d.Subscriptions.TryGetValue(sample.Key, out subscription);
                    if (subscribed) sample.Value(subscription.Key, subscription.Value);
                }
            }
            finally
            {
                lock (Sync) d.InCallbacks = false;
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_get_device_info(IntPtr device, out tobii_device_info_t device_info)
        {
            var info = default(tobii_device_info_t);
            var result = WithDevice(device, d => { info = DeviceInfo; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            device_info = info;
            return result;
        }

        /// <summary>The older spelling of tobii_wait_for_callbacks for one device.</summary>
        public static tobii_error_t WaitForCallbacks(IntPtr device) => tobii_wait_for_callbacks(new[] { device });

        public static tobii_error_t tobii_capability_supported(IntPtr device, tobii_capability_t capability, out bool supported)
        {
            supported = capability == tobii_capability_t.TOBII_CAPABILITY_DISPLAY_AREA_WRITABLE || capability == tobii_capability_t.TOBII_CAPABILITY_CALIBRATION_2D;
            return WithDevice(device, d => tobii_error_t.TOBII_ERROR_NO_ERROR);
        }

        public static tobii_error_t tobii_stream_supported(IntPtr device, tobii_stream_t stream, out bool supported)
        {
            supported = stream <= tobii_stream_t.TOBII_STREAM_GAZE_DATA || stream == tobii_stream_t.TOBII_STREAM_USER_POSITION_GUIDE;
            return WithDevice(device, d => tobii_error_t.TOBII_ERROR_NO_ERROR);
        }

        public static tobii_error_t tobii_get_display_area(IntPtr device, out tobii_display_area_t display_area)
        {
            var area = default(tobii_display_area_t);
            var result = WithDevice(device, d => { area = DisplayArea; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            display_area = area;
            return result;
        }

        /// <summary>Keeps the area and notifies every device subscribed to notifications that it changed.</summary>
        public static tobii_error_t tobii_set_display_area(IntPtr device, ref tobii_display_area_t display_area)
        {
            var area = display_area;
            var result = WithDevice(device, d => { DisplayArea = area; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Feed(new tobii_notification_t
                {
                    type = tobii_notification_type_t.TOBII_NOTIFICATION_TYPE_DISPLAY_AREA_CHANGED,
                    value_type = tobii_notification_value_type_t.TOBII_NOTIFICATION_VALUE_TYPE_DISPLAY_AREA,
                    value = new tobii_notification_value_t { display_area = area }
                });
            }
            return result;
        }

        public static tobii_error_t tobii_get_display_id(IntPtr device, out string display_id)
        {
            string id = null;
            var result = WithDevice(device, d => { id = DisplayId; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            display_id = id;
            return result;
        }

        public static tobii_error_t tobii_set_display_id(IntPtr device, string display_id)
        {
            if (display_id == null) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            var result = WithDevice(device, d => { DisplayId = display_id; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            if (result == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                Post("display_id", (cb, user) => ((tobii_display_id_callback_t)cb)(display_id, user));
            }
            return result;
        }

        public static tobii_error_t tobii_get_geometry_mounting(IntPtr device, out tobii_geometry_mounting_t geometry)
        {
            var mounting = default(tobii_geometry_mounting_t);
            var result = WithDevice(device, d => { mounting = GeometryMounting; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
            geometry = mounting;
            return result;
        }

        /// <summary>
        /// The display stands on its bottom edge, whose centre is at the mounting's external offset from the
        /// tracker (moved sideways by offset_x_mm), and leans back by the mounting's angle.
        /// </summary>
        public static tobii_error_t tobii_calculate_display_area_basic(IntPtr api, float width_mm, float height_mm, float offset_x_mm,
            ref tobii_geometry_mounting_t geometry, ref tobii_display_area_t display_area)
        {
            lock (Sync)
            {
                if (!Apis.ContainsKey(api) || width_mm <= 0 || height_mm <= 0) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            }
            var angle = geometry.angle_deg * Math.PI / 180;
            var offset = geometry.external_offset_mm_xyz;
            var bottomLeft = new TobiiVector3 { x = offset.x + offset_x_mm - width_mm / 2, y = offset.y, z = offset.z };
            var topLeft = new TobiiVector3
            {
                x = bottomLeft.x,
                y = bottomLeft.y + (float)(height_mm * Math.Cos(angle)),
                z = bottomLeft.z - (float)(height_mm * Math.Sin(angle))
            };
            display_area = new tobii_display_area_t
            {
                top_left_mm_xyz = topLeft,
                top_right_mm_xyz = new TobiiVector3 { x = topLeft.x + width_mm, y = topLeft.y, z = topLeft.z },
                bottom_left_mm_xyz = bottomLeft
            };
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_set_output_frequency(IntPtr device, float output_frequency)
        {
            if (output_frequency <= 0) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            return WithDevice(device, d => { OutputFrequency = output_frequency; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
        }

        public static tobii_error_t tobii_set_enabled_eye(IntPtr device, tobii_enabled_eye_t enabled_eye) =>
            WithDevice(device, d => { EnabledEye = enabled_eye; return tobii_error_t.TOBII_ERROR_NO_ERROR; });

        public static tobii_error_t tobii_gaze_point_subscribe(IntPtr device, tobii_gaze_point_callback_t callback, nint user_data) => Subscribe(device, "gaze_point", callback, user_data);
        public static tobii_error_t tobii_gaze_point_unsubscribe(IntPtr device) => Unsubscribe(device, "gaze_point");
        public static tobii_error_t tobii_gaze_origin_subscribe(IntPtr device, tobii_gaze_origin_callback_t callback, nint user_data) => Subscribe(device, "gaze_origin", callback, user_data);
        public static tobii_error_t tobii_gaze_origin_unsubscribe(IntPtr device) => Unsubscribe(device, "gaze_origin");
        public static tobii_error_t tobii_eye_position_normalized_subscribe(IntPtr device, tobii_eye_position_normalized_callback_t callback, nint user_data) => Subscribe(device, "eye_position_normalized", callback, user_data);
        public static tobii_error_t tobii_eye_position_normalized_unsubscribe(IntPtr device) => Unsubscribe(device, "eye_position_normalized");
        public static tobii_error_t tobii_gaze_data_subscribe(IntPtr device, tobii_gaze_data_callback_t callback, nint user_data) => Subscribe(device, "gaze_data", callback, user_data);
        public static tobii_error_t tobii_gaze_data_unsubscribe(IntPtr device) => Unsubscribe(device, "gaze_data");
        public static tobii_error_t tobii_user_presence_subscribe(IntPtr device, tobii_user_presence_callback_t callback, nint user_data) => Subscribe(device, "user_presence", callback, user_data);
        public static tobii_error_t tobii_user_presence_unsubscribe(IntPtr device) => Unsubscribe(device, "user_presence");
        public static tobii_error_t tobii_head_pose_subscribe(IntPtr device, tobii_head_pose_callback_t callback, nint user_data) => Subscribe(device, "head_pose", callback, user_data);
        public static tobii_error_t tobii_head_pose_unsubscribe(IntPtr device) => Unsubscribe(device, "head_pose");
        public static tobii_error_t tobii_user_position_guide_subscribe(IntPtr device, tobii_user_position_guide_callback_t callback, nint user_data) => Subscribe(device, "user_position_guide", callback, user_data);
        public static tobii_error_t tobii_user_position_guide_unsubscribe(IntPtr device) => Unsubscribe(device, "user_position_guide");
        public static tobii_error_t tobii_notifications_subscribe(IntPtr device, tobii_notifications_callback_t callback, nint user_data) => Subscribe(device, "notifications", callback, user_data);
        public static tobii_error_t tobii_notifications_unsubscribe(IntPtr device) => Unsubscribe(device, "notifications");
        public static tobii_error_t tobii_display_id_subscribe(IntPtr device, tobii_display_id_callback_t callback, nint user_data) => Subscribe(device, "display_id", callback, user_data);
        public static tobii_error_t tobii_display_id_unsubscribe(IntPtr device) => Unsubscribe(device, "display_id");

        public static tobii_error_t tobii_calibration_start(IntPtr device, tobii_enabled_eye_t enabled_eye) =>
            WithDevice(device, d =>
            {
                if (Calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_ALREADY_STARTED;
                Calibrating = true;
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });

        public static tobii_error_t tobii_calibration_stop(IntPtr device) =>
            WhileCalibrating(device, () => Calibrating = false);

        public static tobii_error_t tobii_calibration_clear(IntPtr device) =>
            WhileCalibrating(device, () => CalibrationPoints.Clear());

        public static tobii_error_t tobii_calibration_collect_data_2d(IntPtr device, float point_x_norm, float point_y_norm) =>
            WhileCalibrating(device, () => CalibrationPoints.Add(new TobiiVector2 { x = point_x_norm, y = point_y_norm }));

        public static tobii_error_t tobii_calibration_discard_data_2d(IntPtr device, float point_x_norm, float point_y_norm) =>
            WhileCalibrating(device, () => CalibrationPoints.RemoveAll(p => p.x == point_x_norm && p.y == point_y_norm));

        /// <summary>The calibration made from the collected points lists them; with none collected it fails.</summary>
        public static tobii_error_t tobii_calibration_compute_and_apply(IntPtr device) =>
            WithDevice(device, d =>
            {
                if (!Calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
                if (CalibrationPoints.Count == 0) return tobii_error_t.TOBII_ERROR_OPERATION_FAILED;
                var stream = new MemoryStream();
                var writer = new BinaryWriter(stream);
                writer.Write(CalibrationMagic);
                writer.Write(CalibrationPoints.Count);
                CalibrationPoints.ForEach(p => { writer.Write(p.x); writer.Write(p.y); });
                Calibration = stream.ToArray();
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });

        public static tobii_error_t tobii_calibration_retrieve(IntPtr device, out byte[] calibration)
        {
            byte[] data = null;
            var result = WithDevice(device, d => (data = Calibration) == null ? tobii_error_t.TOBII_ERROR_NOT_AVAILABLE : tobii_error_t.TOBII_ERROR_NO_ERROR);
            calibration = data;
            return result;
        }

        public static tobii_error_t tobii_calibration_apply(IntPtr device, byte[] calibration)
        {
            if (ParseCalibration(calibration) == null) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            return WithDevice(device, d => { Calibration = calibration; return tobii_error_t.TOBII_ERROR_NO_ERROR; });
        }

        /// <summary>Only 2D calibration is simulated, so there are no 3D stimulus points.</summary>
        public static tobii_error_t tobii_calibration_stimulus_points_get(IntPtr device, out tobii_calibration_stimulus_points_t stimulus_points)
        {
            stimulus_points = default(tobii_calibration_stimulus_points_t);
            return WithDevice(device, d => tobii_error_t.TOBII_ERROR_NOT_SUPPORTED);
        }

        /// <summary>Reports each point of a calibration made by this tracker as valid and used.</summary>
        public static tobii_error_t tobii_calibration_parse(IntPtr api, IntPtr data, IntPtr data_size,
            tobii_calibration_point_data_receiver_t receiver, IntPtr user_data)
        {
            if (data == IntPtr.Zero || receiver == null) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            var bytes = new byte[data_size.ToInt32()];
            Marshal.Copy(data, bytes, 0, bytes.Length);
            var points = ParseCalibration(bytes);
            if (points == null) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            foreach (var point in points)
            {
                var pointData = new tobii_calibration_point_data_t
                {
                    point_xy = point,
                    left_status = tobii_calibration_point_status_t.TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION,
                    left_mapping_xy = point,
                    right_status = tobii_calibration_point_status_t.TOBII_CALIBRATION_POINT_STATUS_VALID_AND_USED_IN_CALIBRATION,
                    right_mapping_xy = point
                };
                receiver(ref pointData, user_data);
            }
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        private const int CalibrationMagic = 0x5E5ECA11;

        private static List<TobiiVector2> ParseCalibration(byte[] calibration)
        {
            try
            {
                var reader = new BinaryReader(new MemoryStream(calibration));
                if (reader.ReadInt32() != CalibrationMagic) return null;
                return Enumerable.Range(0, reader.ReadInt32()).Select(i => new TobiiVector2 { x = reader.ReadSingle(), y = reader.ReadSingle() }).ToList();
            }
            catch (Exception e) when (e is EndOfStreamException || e is ArgumentNullException)
            {
                return null;
            }
        }

        private static tobii_error_t WhileCalibrating(IntPtr device, Action action) =>
            WithDevice(device, d =>
            {
                if (!Calibrating) return tobii_error_t.TOBII_ERROR_CALIBRATION_NOT_STARTED;
                action();
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });

        /// <summary>Runs a call on an open device under the tracker's lock; a lost connection fails it.</summary>
        internal static tobii_error_t WithDevice(IntPtr device, Func<Device, tobii_error_t> call)
        {
            lock (Sync)
            {
                if (!Devices.TryGetValue(device, out var d)) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
                if (!Connected) return tobii_error_t.TOBII_ERROR_CONNECTION_FAILED;
                return call(d);
            }
        }

        internal static tobii_error_t Subscribe(IntPtr device, string stream, Delegate callback, IntPtr user_data)
        {
            if (callback == null) return tobii_error_t.TOBII_ERROR_INVALID_PARAMETER;
            return WithDevice(device, d =>
            {
                if (d.Subscriptions.ContainsKey(stream)) return tobii_error_t.TOBII_ERROR_ALREADY_SUBSCRIBED;
                d.Subscriptions.Add(stream, new KeyValuePair<Delegate, IntPtr>(callback, user_data));
                return tobii_error_t.TOBII_ERROR_NO_ERROR;
            });
        }

        internal static tobii_error_t Unsubscribe(IntPtr device, string stream) =>
            WithDevice(device, d => d.Subscriptions.Remove(stream) ? tobii_error_t.TOBII_ERROR_NO_ERROR : tobii_error_t.TOBII_ERROR_NOT_SUBSCRIBED);
    }
}
