/*
 * Wraps a native gaze-visualization library in static P/Invoke calls. It covers an initialize,
 * update, show, hide and stop lifecycle, gaze-point input, tracked screen bounds, and tuning
 * values exposed as properties. Each public member forwards straight to one native export, so all
 * state lives on the native side and is shared by every caller in the process. Colors cross the
 * boundary as four floats in R, G, B, A order. A missing library surfaces as DllNotFoundException
 * on the first call that needs it.
 */
using System.Runtime.InteropServices;

namespace Tobii.Tech.NETCommon.TrackingDevice.GazeTrace
{
    public static class GazeNativeInterop
    {
        /// <summary>
        /// SetLastError lets a caller read the native error code through Marshal.GetLastWin32Error
        /// right after any of these calls. The int result of Initialize is passed through
        /// unchanged.
        /// </summary>
        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int GazeNative_Initialize();

        public static int Initialize() => GazeNative_Initialize();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_AddGazePoint(int x, int y);

        /// <summary>
        /// Takes absolute pixel coordinates, which GazeTraceVisualization derives from the bounds
        /// read back through GetScreenBounds.
        /// </summary>
        public static void AddGazePoint(int x, int y) => GazeNative_AddGazePoint(x, y);

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_Update();

        public static void Update() => GazeNative_Update();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_Show();

        public static void Show() => GazeNative_Show();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_Hide();

        public static void Hide() => GazeNative_Hide();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_Stop();

        public static void Stop() => GazeNative_Stop();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_SetScreenBounds(int x, int y, int width, int height);

        public static void SetScreenBounds(int x, int y, int width, int height) => GazeNative_SetScreenBounds(x, y, width, height);

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern void GazeNative_GetScreenBounds(ref int x, ref int y, ref int width, ref int height);

        /// <summary>
        /// The ref arguments carry the caller's values in and the native values back.
        /// GazeTraceVisualization starts all four at zero before each read.
        /// </summary>
        public static void GetScreenBounds(ref int x, ref int y, ref int width, ref int height) => GazeNative_GetScreenBounds(ref x, ref y, ref width, ref height);

        public static float[] GazeColor
        {
            get
            {
                // A fresh four-element buffer is created for each read. Because float is
                // blittable, the array is pinned and the native getter writes into it directly.
                float[] c = new float[4];

                ColorProperty_Get(c);

                return c;
            }
            // Only the first four elements are sent, in R, G, B, A order. A shorter array throws
            // IndexOutOfRangeException before any native call is made.
            set { ColorProperty_Set(value[0], value[1], value[2], value[3]); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetColor", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void ColorProperty_Get(float[] c);

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_SetColor", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void ColorProperty_Set(float r, float g, float b, float a);

        public static float[] BackgroundColor
        {
            get
            {
                // Uses the same pinned four-float buffer as GazeColor, filled by the
                // GazeNative_GetBackgroundColor export.
                float[] c = new float[4];

                BackgroundColorProperty_Get(c);

                return c;
            }
            set { BackgroundColorProperty_Set(value[0], value[1], value[2], value[3]); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetBackgroundColor", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void BackgroundColorProperty_Get(float[] c);

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_SetBackgroundColor", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void BackgroundColorProperty_Set(float r, float g, float b, float a);

        /// <summary>
        /// Decay, Strength, Trail, Size and Filter each map a getter and setter to a native export
        /// pair, with no range check on the managed side. GazeTraceVisualization seeds them to
        /// 0.95, 0.95, 0.7, 0.075 and 0.75.
        /// </summary>
        public static float Decay
        {
            get { return GazeNative_GetDecay(); }
            set { GazeNative_SetDecay(value); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetDecay", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern float GazeNative_GetDecay();

        /// <summary>
        /// This declaration needs no EntryPoint because its method name already matches the export
        /// name.
        /// </summary>
        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void GazeNative_SetDecay(float decay);

        public static float Strength
        {
            get { return GazeNative_GetStrength(); }
            set { GazeNative_SetStrength(value); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetStrength", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern float GazeNative_GetStrength();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void GazeNative_SetStrength(float strength);

        public static float Trail
        {
            get { return GazeNative_GetTrail(); }
            set { GazeNative_SetTrail(value); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetTrail", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern float GazeNative_GetTrail();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void GazeNative_SetTrail(float trail);

        public static float Size
        {
            get { return GazeNative_GetSize(); }
            set { GazeNative_SetSize(value); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetSize", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern float GazeNative_GetSize();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void GazeNative_SetSize(float size);

        public static float Filter
        {
            get { return GazeNative_GetFilter(); }
            set { GazeNative_SetFilter(value); }
        }

        [DllImport("GazeNative.dll", EntryPoint = "GazeNative_GetFilter", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern float GazeNative_GetFilter();

        [DllImport("GazeNative.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern void GazeNative_SetFilter(float value);
    }
}
