// Stands in for the eye tracker behind the stream library: one simulated tracker that the binding's calls reach.
// Its samples come from a settable source: a test calls Feed(...), and a run names a text file of samples in the
// TOBII_SIMULATED_SAMPLES environment variable (lines "gaze <x> <y>", "presence present|away|unknown",
// "head <px> <py> <pz> <rx> <ry> <rz>"; '#' starts a comment), replayed in a loop at the output frequency while a
// device is open. Samples reach a device's subscribed callbacks on the thread that calls
// tobii_device_process_callbacks, as with the real library.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Tobii.StreamEngine.Simulation
{
    public static class SimulatedEyeTracker
    {
        internal static readonly object Sync = new object();
        internal static readonly Dictionary<IntPtr, tobii_custom_log_t> Apis = new Dictionary<IntPtr, tobii_custom_log_t>();
        internal static readonly Dictionary<IntPtr, Device> Devices = new Dictionary<IntPtr, Device>();
        private static long _nextHandle = 0x5E00;
        private static bool _connected = true;
        private static Thread _sampleFileThread;

        /// <summary>The URL under which the tracker is listed and opened.</summary>
        public static string Url { get; set; } = "tobii-ttp://IS5SIM-000001";

        public static tobii_device_info_t DeviceInfo { get; set; } = new tobii_device_info_t
        {
            serial_number = "IS5SIM-000001",
            model = "Simulated eye tracker",
            generation = "IS5",
            firmware_version = "1.0.0",
            integration_type = "peripheral"
        };

        public static tobii_geometry_mounting_t GeometryMounting { get; set; }

        /// <summary>
        /// False while the tracker is unplugged: it is not listed, and open devices report a failed connection
        /// until it is plugged in again and they reconnect.
        /// </summary>
        public static bool Connected
        {
            get { lock (Sync) return _connected; }
            set { lock (Sync) { _connected = value; Monitor.PulseAll(Sync); } }
        }

        // Device state kept as set through the binding.
        internal static tobii_display_area_t DisplayArea;
        internal static string DisplayId = string.Empty;
        internal static tobii_enabled_eye_t EnabledEye = tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH;
        internal static float OutputFrequency = 30;
        internal static byte[] Calibration;
        internal static bool Calibrating;
        internal static readonly List<TobiiVector2> CalibrationPoints = new List<TobiiVector2>();

        public static void Feed(tobii_gaze_point_t sample) =>
            Post("gaze_point", (cb, user) => ((tobii_gaze_point_callback_t)cb)(ref sample, user));

        public static void Feed(tobii_gaze_origin_t sample) =>
            Post("gaze_origin", (cb, user) => ((tobii_gaze_origin_callback_t)cb)(ref sample, user));

        public static void Feed(tobii_eye_position_normalized_t sample) =>
            Post("eye_position_normalized", (cb, user) => ((tobii_eye_position_normalized_callback_t)cb)(ref sample, user));

        public static void Feed(tobii_gaze_data_t sample) =>
            Post("gaze_data", (cb, user) => ((tobii_gaze_data_callback_t)cb)(ref sample, user));

        public static void Feed(tobii_head_pose_t sample) =>
            Post("head_pose", (cb, user) => ((tobii_head_pose_callback_t)cb)(ref sample, user));

        public static void Feed(tobii_user_position_guide_t sample) =>
            Post("user_position_guide", (cb, user) => ((tobii_user_position_guide_callback_t)cb)(ref sample, user));

        public static void Feed(tobii_notification_t notification) =>
            Post("notifications", (cb, user) => ((tobii_notifications_callback_t)cb)(ref notification, user));

        public static void FeedUserPresence(tobii_user_presence_status_t status, long timestampUs) =>
            Post("user_presence", (cb, user) => ((tobii_user_presence_callback_t)cb)(status, timestampUs, user));

        internal static long NowUs => (long)(Stopwatch.GetTimestamp() * (1000000.0 / Stopwatch.Frequency));

        internal static IntPtr NewHandle() => new IntPtr(Interlocked.Increment(ref _nextHandle));

        /// <summary>
        /// Queues a sample for every open device; it is delivered when the device processes its callbacks, to the
        /// callback subscribed for the stream at that time.
        /// </summary>
        internal static void Post(string stream, Action<Delegate, IntPtr> deliver)
        {
            lock (Sync)
            {
                foreach (var device in Devices.Values)
                {
                    device.Pending.Enqueue(new KeyValuePair<string, Action<Delegate, IntPtr>>(stream, deliver));
                }
                Monitor.PulseAll(Sync);
            }
        }

        internal static void Log(tobii_log_level_t level, string text)
        {
            List<tobii_custom_log_t> logs;
            lock (Sync) logs = Apis.Values.Where(l => l?.log_func != null).ToList();
            logs.ForEach(l => l.log_func(l.log_context, level, text));
        }

        internal static void StartSampleFile()
        {
            var path = Environment.GetEnvironmentVariable("TOBII_SIMULATED_SAMPLES");
            if (string.IsNullOrEmpty(path) || !File.Exists(path) || _sampleFileThread != null)
            {
                return;
            }
            _sampleFileThread = new Thread(() => ReplaySampleFile(File.ReadAllLines(path))) { IsBackground = true, Name = "Simulated eye tracker samples" };
            _sampleFileThread.Start();
        }

        private static void ReplaySampleFile(string[] lines)
        {
            var samples = lines.Select(l => l.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Where(t => t.Length > 0).ToList();
            for (var i = 0; samples.Count > 0; i = (i + 1) % samples.Count)
            {
                lock (Sync)
                {
                    if (Devices.Count == 0)
                    {
                        _sampleFileThread = null;
                        return;
                    }
                }
                FeedLine(samples[i]);
                Thread.Sleep((int)(1000 / Math.Max(1f, OutputFrequency)));
            }
        }

        private static void FeedLine(string[] tokens)
        {
            var values = tokens.Skip(1).Select(t => float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0f).ToArray();
            var now = NowUs;
            var valid = tobii_validity_t.TOBII_VALIDITY_VALID;
            switch (tokens[0])
            {
                case "gaze" when values.Length >= 2:
                    var point = new TobiiVector2 { x = values[0], y = values[1] };
                    Feed(new tobii_gaze_point_t { timestamp_us = now, validity = valid, position = point });
                    var eye = new tobii_gaze_data_eye_t { gaze_point_validity = valid, gaze_point_on_display_normalized_xy = point };
                    Feed(new tobii_gaze_data_t { timestamp_tracker_us = now, timestamp_system_us = now, left = eye, right = eye });
                    break;
                case "presence" when tokens.Length >= 2:
                    FeedUserPresence(tokens[1] == "present" ? tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_PRESENT
                        : tokens[1] == "away" ? tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_AWAY
                        : tobii_user_presence_status_t.TOBII_USER_PRESENCE_STATUS_UNKNOWN, now);
                    break;
                case "head" when values.Length >= 6:
                    Feed(new tobii_head_pose_t
                    {
                        timestamp_us = now,
                        position_validity = valid,
                        position_xyz = new TobiiVector3 { x = values[0], y = values[1], z = values[2] },
                        rotation_x_validity = valid,
                        rotation_y_validity = valid,
                        rotation_z_validity = valid,
                        rotation_xyz = new TobiiVector3 { x = values[3], y = values[4], z = values[5] }
                    });
                    break;
            }
        }

        /// <summary>One opened device handle: its subscriptions and the samples waiting for it.</summary>
        internal sealed class Device
        {
            public readonly Dictionary<string, KeyValuePair<Delegate, IntPtr>> Subscriptions = new Dictionary<string, KeyValuePair<Delegate, IntPtr>>();
            public readonly Queue<KeyValuePair<string, Action<Delegate, IntPtr>>> Pending = new Queue<KeyValuePair<string, Action<Delegate, IntPtr>>>();
            public bool InCallbacks;
        }
    }
}
