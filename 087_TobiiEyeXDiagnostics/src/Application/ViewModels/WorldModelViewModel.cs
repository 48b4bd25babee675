/*
 * Drives a world-model diagnostics view. At construction it merges all screens into one
 * virtual-screen rectangle, and every display, interactor and query rectangle is then normalized
 * to fractions of it. A 100 ms dispatcher timer polls the service for a snapshot of interactors
 * and for point-cache data. Each window id in the point cache gets a unique color through two
 * dictionaries kept in step, so a click on the image maps the pixel back to an id whose window
 * details are printed to the console. Query events are marshaled onto the dispatcher and kept as
 * one latest model per query type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Color = System.Windows.Media.Color;
using Tobii.EyeX.Common.Presentation;
using Tobii.EyeX.Common.Presentation.Extensions;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;
using BoundsType = Tobii.Interaction.Framework.BoundsType;

namespace Tobii.EyeX.Diagnostics.Application.ViewModels
{
    public class WorldModelViewModel : ViewModelBase
    {
        private readonly IDiagnosticsServices _diagnosticsServices;
        private readonly ISpaceChanger _spaceChanger;
        /// <summary>
        /// Holds the latest query model for each query type; a new query of a type replaces the
        /// previous one.
        /// </summary>
        private readonly Dictionary<QueryType, QueryModel> _queryModels = new Dictionary<QueryType, QueryModel>();
        private DispatcherTimer _updateTimer;
        private readonly Random _random = new Random();
        /// <summary>
        /// Together with the next map, forms a two-way id/color mapping that AssignColor keeps in
        /// step, so a clicked color can be turned back into its window id.
        /// </summary>
        private readonly Dictionary<ulong, Color> _winIdColorMap = new Dictionary<ulong, Color>();
        private readonly Dictionary<Color, ulong> _colorToWinIdMap = new Dictionary<Color, ulong>();
        private WriteableBitmap _pointCacheBitmap;
        /// <summary>
        /// Starts as 1x1 so Normalize never divides by zero when no screens are found.
        /// </summary>
        private Rectangle _virtualScreenBounds = new Rectangle(0, 0, 1, 1);
        private TimeSpan _updateTimespan = TimeSpan.FromMilliseconds(100);

        public WorldModelViewModel(Dispatcher dispatcher, IDiagnosticsServices diagnosticsServices) : base(dispatcher)
        {
            _diagnosticsServices = diagnosticsServices;
            _diagnosticsServices.Query += DiagnosticsServicesOnQuery;

            Displays = new ObservableCollection<DisplayModel>();
            Interactors = new ObservableCollection<InteractorModel>();
            Queries = new ObservableCollection<QueryModel>();
            _pointCacheBitmap = CreateBitmap(600, 400);

            // The space changer and the virtual-screen bounds must be in place before the timer
            // exists, because every tick converts and normalizes with them.
            _spaceChanger = diagnosticsServices.SpaceChanger;
            SetupDisplays();
            SetupUpdateTimer();
            // Reserves id 0 as black; random colors have components of 80–199 and can never match
            // it, and WinIdFromColor also falls back to 0.
            AssignColor(0ul, Color.FromRgb(0, 0, 0));
        }

        private static WriteableBitmap CreateBitmap(int width, int height)
        {
            return new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgr32, null);
        }

        private void SetupUpdateTimer()
        {
            // This DispatcherTimer constructor starts the timer, so Update runs on the dispatcher
            // every 100 ms from construction onward.
            _updateTimer = new DispatcherTimer(_updateTimespan, DispatcherPriority.Render, (c, e) => Update(), Dispatcher);
        }

        /// <summary>
        /// Each tick fetches a snapshot spanning -10000 to 10000 on both axes, rebuilds the
        /// interactor list from scratch, then refreshes the point-cache bitmap. A cancelled fetch
        /// ends that tick silently, and the next tick tries again.
        /// </summary>
        private async void Update()
        {
            try
            {
                if (!_diagnosticsServices.IsConnected)
                    return;

                var snapshot = await _diagnosticsServices.GetSnapshot(new Rectangle(-10000, -10000, 20000, 20000));
                Interactors.Clear();
                foreach (var interactor in snapshot.Interactors)
                {
                    AddInteractor(interactor);
                }

                var imageData = await _diagnosticsServices.GetPointCacheImageData();
                UpdatePointCacheImage(imageData);
            }
            catch (TaskCanceledException)
            {
            }
        }

        public ObservableCollection<DisplayModel> Displays { get; private set; }
        public ObservableCollection<InteractorModel> Interactors { get; private set; }
        public ObservableCollection<QueryModel> Queries { get; private set; }

        public WriteableBitmap PointCacheBitmap
        {
            get => _pointCacheBitmap;
            private set
            {
                // Skips the notification when the same bitmap is assigned again;
                // UpdatePointCacheImage reassigns it only when the size changes.
                if (_pointCacheBitmap == value)
                    return;

                _pointCacheBitmap = value;
                NotifyPropertyChanged(nameof(PointCacheBitmap));
            }
        }

        public Rectangle VirtualScreenBounds
        {
            get => _virtualScreenBounds;
            set => SetProperty(ref _virtualScreenBounds, value, nameof(VirtualScreenBounds));
        }

        public double VirtualScreenAspectRatio
        {
            get
            {
                // Falls back to 1 when either side is not positive.
                if (VirtualScreenBounds.Width > 0 && VirtualScreenBounds.Height > 0)
                {
                    return VirtualScreenBounds.Width / VirtualScreenBounds.Height;
                }
                return 1;
            }
        }

        /// <summary>
        /// The 600x400 starting bitmap gives 1.5.
        /// </summary>
        public double PointCacheAspectRatio => PointCacheBitmap.Width / (double)PointCacheBitmap.Height;

        public void AddInteractor(IInteractor interactor)
        {
            // Only rectangular interactors are drawn; others are dropped without notice.
            if (interactor.Bounds.BoundsType != BoundsType.Rectangular)
                return;

            Interactors.Add(new InteractorModel(_spaceChanger, interactor, Normalize));
        }

        private ulong WinIdFromColor(Color col)
        {
            // An unknown color maps to 0, the id reserved for black.
            return !_colorToWinIdMap.ContainsKey(col) ? 0 : _colorToWinIdMap[col];
        }

        /// <summary>
        /// Hue is divided by 6, so it is read on a 0–6 scale, while saturation and luminosity are
        /// 0–1. With zero saturation every channel is luminosity × 255; for example, 0.5 rounds to
        /// 128.
        /// </summary>
        public static Color HslToRgb(double alpha, double hue, double saturation, double luminosity)
        {
            byte r, g, b;
            if (Math.Abs(saturation) < 1e-11)
            {
                //greyscale
                r = (byte)Math.Round(luminosity * 255.0);
                g = (byte)Math.Round(luminosity * 255.0);
                b = (byte)Math.Round(luminosity * 255.0);
            }
            else
            {
                var h = hue / 6.0;
                // t2 and t1 are the upper and lower channel levels; red and blue are sampled a
                // third of the hue circle either side of green.
                var t2 = luminosity < 0.5 ? luminosity * (1.0 + saturation) : (luminosity + saturation) - (luminosity * saturation);
                var t1 = 2.0 * luminosity - t2;

                var tr = h + (1.0 / 3.0);
                var tg = h;
                var tb = h - (1.0 / 3.0);
                tr = ColorCalc(tr, t1, t2);
                tg = ColorCalc(tg, t1, t2);
                var tgr = ColorCalc(tb, t1, t2);
                r = (byte)Math.Round(tr * 255.0);
                g = (byte)Math.Round(tg * 255.0);
                b = (byte)Math.Round(tgr * 255.0);
            }

            return Color.FromArgb((byte)Math.Round(alpha * 255), r, g, b);
        }

        private static double ColorCalc(double c, double t1, double t2)
        {
            // Wraps c into 0–1 once, then by sixth of the circle returns a rising ramp, a plateau
            // at t2, a falling ramp, or the floor t1.
            if (c < 0) c += 1.0;
            if (c > 1) c -= 1.0;
            if (6.0 * c < 1.0) return t1 + (t2 - t1) * 6.0 * c;
            if (2.0 * c < 1.0) return t2;
            if (3.0 * c < 2.0) return t1 + (t2 - t1) * ((2.0 / 3.0) - c) * 6.0;
            return t1;
        }

        /// <summary>
        /// Returns the cached color for an id. Otherwise it draws random opaque colors, each
        /// component in 80–199, until one is not yet used, and records it in both maps.
        /// </summary>
        private Color GetColor(ulong hwnd)
        {
            Color col;
            if (_winIdColorMap.TryGetValue(hwnd, out col))
                return col;

            do
            {
                var r = (byte)_random.Next(80, 0xC8);
                var g = (byte)_random.Next(80, 0xC8);
                var b = (byte)_random.Next(80, 0xC8);
                col = Color.FromArgb(0xFF, r, g, b);
            } while (_colorToWinIdMap.ContainsKey(col));

            AssignColor(hwnd, col);
            return col;
        }

        private void AssignColor(ulong hwnd, Color color)
        {
            // Dictionary.Add throws on a duplicate key, so each id and each color can be assigned
            // only once; GetColor checks before calling.
            _winIdColorMap.Add(hwnd, color);
            _colorToWinIdMap.Add(color, hwnd);
        }

        public void PointCacheImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            var image = sender as Image;
            if (image == null)
                return;

            // The click is scaled to 0–1 of the displayed image, then to bitmap pixels, and
            // clamped to the last pixel. A click on the right edge of a 300-wide image over a
            // 600-wide bitmap gives 600, clamped to 599.
            var localPos = Mouse.GetPosition(image);
            localPos.X /= image.ActualWidth;
            localPos.Y /= image.ActualHeight;

            var x = Math.Min((int)(localPos.X * PointCacheBitmap.Width), (int)(PointCacheBitmap.Width) - 1);
            var y = Math.Min((int)(localPos.Y * PointCacheBitmap.Height), (int)(PointCacheBitmap.Height) - 1);
            var rect = new Int32Rect(x, y, 1, 1);
            var cb = new CroppedBitmap(PointCacheBitmap, rect);
            var pixels = new byte[4];
            cb.CopyPixels(pixels, 4, 0);

            // The bytes are read in the same R, G, B order that UpdatePointCacheImage writes them,
            // so the rebuilt color matches the key stored in the color map.
            var color = Color.FromArgb(0xFF, pixels[0], pixels[1], pixels[2]);
            var winId = WinIdFromColor(color);
            PrintWindowInfo(winId);
        }

        public void PrintWindowInfo(ulong winId)
        {
            // An id with any bit set in the upper 32 bits, such as 0x100000001, is reported as a
            // virtual window; any other id is treated as a window handle and queried through
            // WindowHelper.
            if ((winId & 0xFFFFFFFF00000000) != 0)
            {
                Console.WriteLine();
                Console.WriteLine($"windowId: {winId} ({winId:X}) - virtual window");
            }
            else
            {
                // real window
                var hwnd = new IntPtr((long)winId);
                var procId = 0u;
                string winClassName;
                string winText;
                string path;
                Console.WriteLine();
                Console.WriteLine("Handle:      {0} (0x{0:X})", winId);
                Console.WriteLine("Class:       {0}", WindowHelper.GetWindowClassName(hwnd, out winClassName) ? winClassName : "n/a");
                Console.WriteLine("Text:        {0}", WindowHelper.GetWindowText(hwnd, out winText) ? winText : "n/a");
                Console.WriteLine("PID:         {0}", WindowHelper.GetWindowProcessId(hwnd, out procId) ? "" + procId : "n/a");
                Console.WriteLine("File:        {0}", WindowHelper.GetWindowProcessFileName((int)procId, out path) ? path : "n/a");
                Console.WriteLine("Visible:     {0}", WindowHelper.GetWindowVisible(hwnd) ? true : false);
                Console.WriteLine("Layered:     {0}", WindowHelper.GetWindowLayered(hwnd) ? true : false);
                Console.WriteLine("Transparent: {0}", WindowHelper.GetWindowTransparent(hwnd) ? true : false);
                bool cloaked;
                Console.WriteLine("Cloaked:     {0}", WindowHelper.GetDmwCloaked(hwnd, out cloaked) ? "" + cloaked : "n/a");

                Rectangle winBounds;
                if (WindowHelper.GetWindowRectangle(hwnd, out winBounds))
                {
                    Console.WriteLine("Bounds:      Left={0}, Top={1}, Right={2}, Bottom={3}", winBounds.Left, winBounds.Top, winBounds.Right, winBounds.Bottom);
                }
                else
                {
                    Console.WriteLine("Bounds:      n/a");
                }
            }
        }

        public void UpdatePointCacheImage(PointCacheImageData pointCacheImageData)
        {
            var ccWidth = pointCacheImageData.Width;
            var ccHeight = pointCacheImageData.Height;

            // Empty data leaves the current bitmap untouched.
            if (ccWidth == 0 || ccHeight == 0)
                return;

            // A new bitmap is created only when the size changes; the property setter raises the
            // change notification.
            if (ccWidth != (int)PointCacheBitmap.Width || ccHeight != (int)PointCacheBitmap.Height)
            {
                PointCacheBitmap = CreateBitmap(ccWidth, ccHeight);
            }
            var arraySize = ccWidth * ccHeight * 4;
            var pixelData = new byte[arraySize];

            int finalWidth = ccWidth;
            int finalHeight = ccHeight;
            // finalWidth and finalHeight equal the data size, so both ratios are 1 and each pixel
            // reads the sample at its own position.
            var xratio = ccWidth / (float)finalWidth;
            var yratio = ccHeight / (float)finalHeight;
            for (var y = 0; y < finalHeight; y++)
            for (var x = 0; x < finalWidth; x++)
            {
                var ox = Math.Min(x * xratio, ccWidth);
                var oy = Math.Min(y * yratio, ccHeight);
                // The data is row-major: sample (x, y) sits at x + y × width.
                var offset = (int)ox + (int)oy * ccWidth;
                // GetColor assigns a color to each id the first time it is seen, so both maps grow
                // as new ids appear.
                var color = GetColor(pointCacheImageData.Data[offset]);
                // Each pixel takes four bytes in R, G, B, A order; PointCacheImageMouseDown reads
                // the first three back in this same order.
                pixelData[(y * ccWidth + x) * 4] = color.R;
                pixelData[(y * ccWidth + x) * 4 + 1] = color.G;
                pixelData[(y * ccWidth + x) * 4 + 2] = color.B;
                pixelData[(y * ccWidth + x) * 4 + 3] = color.A;
            }

            // The back buffer may only be written while locked, and rows are packed at width × 4
            // bytes as in the array; the dirty rectangle makes the whole image redraw after
            // Unlock.
            PointCacheBitmap.Lock();
            Marshal.Copy(pixelData, 0, PointCacheBitmap.BackBuffer, arraySize);
            PointCacheBitmap.AddDirtyRect(new Int32Rect(0, 0, ccWidth, ccHeight));
            PointCacheBitmap.Unlock();
        }

        public void UpdateQuery(IQuery query, QueryType queryType)
        {
            var rect = query.Bounds.ToRectangle();
            var pixelRect = _spaceChanger.ToPixelSpace(rect);
            var normalizedRect = Normalize(pixelRect);
            // Storing by type keeps one model per query type; Queries is then rebuilt from all
            // stored types.
            _queryModels[queryType] = new QueryModel(normalizedRect, queryType);
            Queries.Clear();
            Queries.AddRange(_queryModels.Values);
        }

        private Rectangle Normalize(Rectangle rect)
        {
            // Maps a pixel rectangle to fractions of the virtual screen. With bounds (-1920, 0,
            // 3840, 1080), a rectangle at left 0 with width 1920 gives left 0.5 and width 0.5.
            return new Rectangle(
                (rect.Left - VirtualScreenBounds.Left) / VirtualScreenBounds.Width,
                (rect.Top - VirtualScreenBounds.Top) / VirtualScreenBounds.Height,
                rect.Width / VirtualScreenBounds.Width,
                rect.Height / VirtualScreenBounds.Height);
        }

        private void SetupDisplays()
        {
            Displays.Clear();

            var screens = System.Windows.Forms.Screen.AllScreens.Select(x => new Rectangle(x.Bounds.X, x.Bounds.Y, x.Bounds.Width, x.Bounds.Height)).ToList();

            // With no screens, the 1x1 default remains and no displays are added.
            if (screens.IsEmpty())
                return;

            // The virtual screen is the union of all screens; for example, (0,0,1920,1080) and
            // (1920,0,1280,1024) give (0,0,3200,1080).
            var left = screens.Min(x => x.Left);
            var right = screens.Max(x => x.Right);
            var top = screens.Min(y => y.Top);
            var bottom = screens.Max(y => y.Bottom);

            // Must be set before the displays are normalized, because Normalize reads it.
            VirtualScreenBounds = new Rectangle(left, top, right - left, bottom - top);

            foreach (var screen in screens)
            {
                Displays.Add(new DisplayModel(Normalize(screen)));
            }
        }

        private void DiagnosticsServicesOnQuery(object sender, QueryInfoEventArgs args)
        {
            // Query events are posted to the dispatcher, so UpdateQuery changes the collections on
            // the dispatcher's thread rather than on the thread that raised the event.
            Dispatcher.BeginInvoke(() => UpdateQuery(args.Query, args.QueryType));
        }
    }
}
