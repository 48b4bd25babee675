/*
 * Turns eye-tracker samples into lens moves for the compositor layer drawn over the desktop.
 * Initialize sets up the dispatcher queue and the window styles, and Start starts the screen-shot
 * provider and then the compositor. After that, each UpdateGaze sample is converted to window
 * pixels, filtered so that small shifts are ignored, and forwarded as a position, a scale and a
 * redraw. The lens grows with distance from the window centre, between the configured minimum and
 * maximum scales. UpdateSettings changes those limits, the move threshold, and whether the cursor
 * replaces gaze.
 */
using System;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Experience.Streaming.Domain.Actions;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    class FoveatedDesktopImageHandler : IFoveatedDesktopImageHandler
    {
        private readonly User32Facade _user32;
        private readonly ISharpDXScreenShotProvider _sharpDXScreenShotProvider;
        private readonly IFoveatedWindow _window;
        private readonly ICoreDispatcherHelper _coreDispatcherHelper;
        private readonly ICompositorHelper _compositorHelper;
        private double ActualWidth => _window.ActualWidth;
        private double ActualHeight => _window.ActualHeight;
        /// <summary>
        /// Unscaled lens size, the same base that CompositorHelper.SizeLens uses; here it turns the
        /// threshold fraction into pixels.
        /// </summary>
        private const float _lensWidth = 200f;
        private const float _lensHeight = 100f;
        /// <summary>
        /// Fraction of the scaled lens size that gaze must shift before the lens follows.
        /// </summary>
        private float _lensThreshold = 0.1f;
        private (float min, float max) _lensScale = (3.5f, 7f);
        private bool _useMousePosition;
        /// <summary>
        /// Last gaze point the lens moved to; it starts at (0,0), so the first valid sample far
        /// enough from the origin moves the lens.
        /// </summary>
        private Vector2 _previousGazePoint;

        public FoveatedDesktopImageHandler(User32Facade user32, ISharpDXScreenShotProvider sharpDXScreenShotProvider, IFoveatedWindow window,
            ICoreDispatcherHelper coreDispatcherHelper, ICompositorHelper compositorHelper)
        {
            _user32 = user32;
            _sharpDXScreenShotProvider = sharpDXScreenShotProvider;
            _window = window;
            _coreDispatcherHelper = coreDispatcherHelper;
            _compositorHelper = compositorHelper;
        }

        public void Initialize()
        {
            // The queue is created here because CompositorHelper.Start creates a Compositor, which
            // needs one on its thread.
            _coreDispatcherHelper.InitializeCoreDispatcher();

            _user32.SetWindowDisplayAffinity(_window.Handle, User32Facade.DisplayAffinity.AllowCapture |
                                                            User32Facade.DisplayAffinity.DisplayAffinityMonitor);

            _user32.SetTransparentToolWindow(_window.Handle);
        }

        public void Start()
        {
            _sharpDXScreenShotProvider.Start();
            // The lens starts at the minimum scale, which is the scale at the window centre.
            _compositorHelper.Start(_window, _lensScale.min);
        }

        public void Stop()
        {
            _compositorHelper.Stop();
            _sharpDXScreenShotProvider.Stop();
        }

        public void SetBounds(Rectangle bounds)
        {
            _window.Left = bounds.Left;
            _window.Top = bounds.Top;
            _window.Width = bounds.Width;
            _window.Height = bounds.Height;
        }

        public void UpdateGaze(GazeData gazeData)
        {
            Vector2 combinedGazePoint = CombinedGazePoint(gazeData);

            // Zero means neither eye was valid, so the sample is dropped; this also skips the
            // cursor branch below.
            if (combinedGazePoint == Vector2.Zero)
            {
                return;
            }

            // Cursor mode moves the lens on every valid sample without the threshold and leaves
            // _previousGazePoint unchanged; if reading the cursor fails, gaze is used instead.
            if (_useMousePosition && _user32.GetCursorPos(out Win32Point point))
            {
                var gazePoint = new Vector2(point.X, point.Y);

                _compositorHelper.MoveLens(gazePoint);
                _compositorHelper.SizeLens(CalculateLensScale(gazePoint));
                _compositorHelper.UpdateLens();
                return;
            }

            // The threshold is measured from the last point the lens moved to, not from the last
            // sample, so slow drift builds up until it crosses.
            if (ShouldLensMove(_previousGazePoint, combinedGazePoint))
            {
                _previousGazePoint = combinedGazePoint;

                _compositorHelper.MoveLens(combinedGazePoint);
                _compositorHelper.SizeLens(CalculateLensScale(combinedGazePoint));
                _compositorHelper.UpdateLens();
            }
        }

        /// <summary>
        /// Resizes the lens at the last gaze point but does not call UpdateLens, so the new size
        /// appears with the next redraw.
        /// </summary>
        public void UpdateSettings((float min, float max) lensScale, float lensShiftThreshold, bool useMousePosition)
        {
            _lensScale = lensScale;
            _lensThreshold = lensShiftThreshold;
            _useMousePosition = useMousePosition;

            _compositorHelper.SizeLens(CalculateLensScale(_previousGazePoint));
        }

        /// <summary>
        /// Example: for a 1920x1080 window the centre is (960,540) and the divisor is 540. Gaze at
        /// the centre gives 0 and the minimum scale (3.5 by default), and gaze at (960,0) gives 1
        /// and the maximum (7). Toward the corners dist exceeds 1, about 2.04 at (0,0), and is
        /// passed to Lerp as it is.
        /// </summary>
        internal float CalculateLensScale(Vector2 gazePoint)
        {
            var center = new Vector2(ActualWidth / 2d, ActualHeight / 2d);
            // Dividing by the shorter half-side makes 1 equal the distance to the nearest edge
            // midpoint; the floor of 1 avoids dividing by zero before the window has a size.
            var max = Math.Max(1d, Math.Min(center.X, center.Y));

            var dist = Vector2.Distance(gazePoint, center) / max;

            return (float)MathHelper.Lerp(_lensScale.min, _lensScale.max, dist);
        }

        private bool ShouldLensMove(Vector2 previousGazePoint, Vector2 gazePoint)
        {
            // The scale comes from the previous point, so the allowed shift grows when the lens
            // sits far from the centre.
            float scale = CalculateLensScale(previousGazePoint);

            // Example at scale 3.5 and threshold 0.1: 70 px horizontally and 35 px vertically.
            float threshold = scale * _lensWidth * _lensThreshold;
            float height = scale * _lensHeight * _lensThreshold;

            if (Math.Abs(gazePoint.X - previousGazePoint.X) > threshold)
            {
                return true;
            }

            if (Math.Abs(gazePoint.Y - previousGazePoint.Y) > height)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Normalized display coordinates are multiplied by the window size to get pixels; with
        /// both eyes valid, a left X of 0.4 and a right X of 0.6 on a 1920-wide window give 0.5 ×
        /// 1920 = 960.
        /// </summary>
        private Vector2 CombinedGazePoint(GazeData gazeData)
        {
            if (gazeData.Left.GazePointValidity == Validity.Valid &&
                gazeData.Right.GazePointValidity == Validity.Valid)
            {
                return new Vector2(
                    ((gazeData.Left.GazePointOnDisplayNormalizedXy.X + gazeData.Right.GazePointOnDisplayNormalizedXy.X) / 2d) *
                    ActualWidth,
                    ((gazeData.Left.GazePointOnDisplayNormalizedXy.Y + gazeData.Right.GazePointOnDisplayNormalizedXy.Y) / 2d) *
                    ActualHeight);
            }

            // With only one valid eye, that eye's point is used alone.
            if (gazeData.Left.GazePointValidity == Validity.Valid)
            {
                return new Vector2(
                    gazeData.Left.GazePointOnDisplayNormalizedXy.X * ActualWidth,
                    gazeData.Left.GazePointOnDisplayNormalizedXy.Y * ActualHeight);
            }

            if (gazeData.Right.GazePointValidity == Validity.Valid)
            {
                return new Vector2(
                    gazeData.Right.GazePointOnDisplayNormalizedXy.X * ActualWidth,
                    gazeData.Right.GazePointOnDisplayNormalizedXy.Y * ActualHeight);
            }

            // No valid eye; callers treat zero as no data, so a real point at exactly (0,0) is
            // dropped too.
            return Vector2.Zero;
        }
    }
}
