/*
 * Shows a small overlay window with a radial gradient background that can be centred on a screen
 * point. It can be faded in, hidden with a collapsing-gradient animation, or hidden with a plain
 * fade. The movement and show/hide methods queue their work on the supplied dispatcher with
 * InvokeAsync and return before it runs. ApplyColorScheme sets Background directly, so it has to
 * be called on the window's thread, as the constructor does. Each colour scheme is a list of
 * colour strings and offsets turned into a GradientStopCollection. Positions arrive in pixels, are
 * converted to DIU, and are offset by the radius so the window is centred on the point.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core.Views;

namespace Tobii.EyeX.Interaction.Modules.Pointers.UI
{
    /// <summary>
    /// Provides a small overlay / window that can
    /// * be moved around to point at stuff like the mouse pointer and gaze
    /// * can be made to appear with an expanding circle that fades in
    /// </summary>
    public class PointerCoronaWindow : NotCloseableOverlayWindow
    {
        /// <summary>
        /// Selects which stop list ApplyColorScheme uses; Grey also serves as the fallback for any
        /// other value.
        /// </summary>
        public enum ColorScheme
        {
            Grey,
            Tobii,
            Frozen
        }

        internal struct GradientStopStruct
        {
            /// <summary>
            /// Chaining to this() lets the struct constructor assign auto-properties through their
            /// private setters.
            /// </summary>
            public GradientStopStruct(string colorValue, double stopCoordinate)
                : this()
            {
                StopCoordinate = stopCoordinate;
                ColorValue = colorValue;
            }

            public string ColorValue { get; private set; }

            public double StopCoordinate { get; private set; }
        }

        public enum AnimationDirection
        {
            FromCenter,
            TowardsCenter,
            Appear,
        }

        private readonly Dispatcher _dispatcher;
        /// <summary>
        /// Integer half of the diameter, e.g. a diameter of 61 gives 30.
        /// </summary>
        private readonly int _coronaRadius;

        /// <summary>
        /// Stops run in ascending offset order from the centre (0.0) to the edge (1.0).
        /// </summary>
        private readonly List<GradientStopStruct> _greyColors = new List<GradientStopStruct>
            {
                new GradientStopStruct("#00000000", 0.0),
                new GradientStopStruct("#05a0a0a0", 0.68),
                new GradientStopStruct("#FFFFFFFF", 0.72),
                new GradientStopStruct("#FF303030", 0.78),
                new GradientStopStruct("#18808080", 0.9),
                new GradientStopStruct("#00000000", 1.0)
            };

        private readonly List<GradientStopStruct> _tobiiColors = new List<GradientStopStruct>
            {
                new GradientStopStruct("#00000000", 0.0),
                new GradientStopStruct("#05F58238", 0.7),
                new GradientStopStruct("#6aF58238", 0.72),
                new GradientStopStruct("#18F58238", 0.9),
                new GradientStopStruct("#00000000", 1.0)
            };

        private readonly List<GradientStopStruct> _frozenColors = new List<GradientStopStruct>
            {
                new GradientStopStruct("#00000000", 0.0),
                new GradientStopStruct("#0558A5C4", 0.7),
                new GradientStopStruct("#6a58A5C4", 0.72),
                new GradientStopStruct("#1858A5C4", 0.9),
                new GradientStopStruct("#00000000", 1.0)
            };

        public PointerCoronaWindow(IEyeTrackingScreenProvider screenProvider, Dispatcher dispatcher, int diameterInPixels)
            : base(screenProvider, false, true)
        {
            _dispatcher = dispatcher;
            WindowStyle = WindowStyle.None;
            Title = "Tobii Pointer Corona";
            Width = diameterInPixels;
            Height = diameterInPixels;

            // Runs on the constructing thread, so the window must be created on the thread that
            // owns it.
            ApplyColorScheme(ColorScheme.Grey);

            _coronaRadius = diameterInPixels/2;
        }

        public void MoveTo(Vector2 point)
        {
            // Queued work runs in call order on the dispatcher, so consecutive moves apply in
            // sequence, after this method returns.
            _dispatcher.InvokeAsync(() => { MoveToInternal(point); });
        }

        public void ShowCornaAt(Vector2 point)
        {
            _dispatcher.InvokeAsync(() =>
            {
                // Moving before FadeShow in the same queued call means the window appears at the
                // new point rather than the old one.
                MoveToInternal(point);
                FadeShow();
            });
        }

        public void HideCorona()
        {
            _dispatcher.InvokeAsync(() =>
            {
                // The cast holds because Background is only set by ApplyColorScheme, which always
                // assigns a RadialGradientBrush.
                AnimateOutGradientBrush((GradientBrush) Background);
            });
        }

        public void NoAnimationHide()
        {
            _dispatcher.InvokeAsync(() =>
            {
                // Skips the gradient animation and uses only the base fade.
                base.FadeHide();
            });
        }

        public void SetOpactiy(double i)
        {
            _dispatcher.InvokeAsync(() =>
            {
                // Because the lambda returns the assigned value, the result-returning InvokeAsync
                // overload is chosen; the result is not used.
                return Opacity = i;
            });
        }

        public void ApplyColorScheme(ColorScheme newScheme)
        {
            GradientStopCollection stops;
            switch (newScheme)
            {
                // The default label's position does not matter: Grey and any value without its own
                // case use the grey list.
                default:
                    stops = CreateGradientStop(_greyColors);
                    break;
                case ColorScheme.Tobii:
                    stops = CreateGradientStop(_tobiiColors);
                    break;
                case ColorScheme.Frozen:
                    stops = CreateGradientStop(_frozenColors);
                    break;
            }

            // A new brush is built on each call, replacing whichever brush was there before.
            Background = new RadialGradientBrush(stops);
        }

        private void AnimateOutGradientBrush(GradientBrush brush)
        {
            foreach (var stop in brush.GradientStops)
            {
                // Each stop shrinks from its current offset to 0 over 50 ms. FillBehavior.Stop
                // returns the offsets to their base values afterwards, so the same brush can be
                // shown again.
                var animation = new DoubleAnimation(stop.Offset, 0.0,
                    new Duration(TimeSpan.FromMilliseconds(50)), FillBehavior.Stop);
                stop.BeginAnimation(GradientStop.OffsetProperty, animation);
            }

            // Started in the same dispatcher call as the offset animations, so the collapse and
            // the fade run together.
            FadeHide();
        }

        private static GradientStopCollection CreateGradientStop(IReadOnlyCollection<GradientStopStruct> scheme)
        {
            // The capacity equals the scheme count, but strings that convert to null are skipped,
            // so the collection can end up with fewer stops.
            var stops = new GradientStopCollection(scheme.Count);
            foreach (var gs in scheme)
            {
                var value = ColorConverter.ConvertFromString(gs.ColorValue);
                if (value != null)
                {
                    stops.Add(new GradientStop((System.Windows.Media.Color) value, gs.StopCoordinate));
                }
            }

            return stops;
        }

        private void MoveToInternal(Vector2 point)
        {
            var diuPoint = ScreenManager.PixelsToDiu(this, (Point)point);
            // Subtracting the radius centres the window on the point, e.g. DIU (500,300) with
            // radius 30 gives a top-left corner of (470,270).
            Left = diuPoint.X - _coronaRadius;
            Top = diuPoint.Y - _coronaRadius;
        }
    }
}
