/*
 * Draws a debug overlay showing the cursor, the lightly filtered gaze point, recent mouse movement
 * and status text for the motion teleport behavior. Each render first snapshots the cursor
 * position, gaze and mouse move history while holding a lock on the MotionTeleportBehavior object.
 * It then converts these pixel positions to device-independent units through the tracked screen.
 * Around the cursor it draws the dead-zone circle, outlined in green while the behavior stands by
 * for teleport. Below that it draws a small ruler and labels for held buttons, recent scroll wheel
 * use, cursor-to-gaze distance and the JustTeleported state.
 */
using System.Collections.Generic;
using System.Windows.Media;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;

namespace Tobii.EyeX.Interaction.Modules.Pointers.UI
{
    internal class MouseDebugOverlay : AbstractRenderingOverlay
    {
        private readonly MouseAnalyzer _mouseManager;
        private readonly IGazeManager _gaze;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IMouseButtonsStateProvider _mouseButtonsStateProvider;

        public MouseDebugOverlay(
            IMotionTeleportBehavior motionTeleportBehavior, 
            IEyeTrackingScreenProvider eyeTrackingScreenProvider, 
            MouseAnalyzer mouseManager, 
            IGazeManager gaze, 
            ICursorPositionManager cursorPositionManager,
            IMouseButtonsStateProvider mouseButtonsStateProvider)
            : base(motionTeleportBehavior, eyeTrackingScreenProvider)
        {
            _mouseManager = mouseManager;
            _gaze = gaze;
            _cursorPositionManager = cursorPositionManager;
            _mouseButtonsStateProvider = mouseButtonsStateProvider;
        }

        protected override void OnRender(DrawingContext g)
        {
            // Nothing is drawn while the window is hidden.
            if (!IsVisible)
                return;

            var buttonCount = GetButtonCount();

            Vector2 m;
            List<Vector2> l;
            List<TimeContainer<Tobii.Common.Input.EventArguments.MouseMoveEventArgs>> lmm;

            // Locking on the behavior instance keeps this snapshot consistent with other code that
            // locks on the same object. The history is copied, so drawing happens outside the
            // lock.
            lock (MotionTeleportBehavior)
            {
                // A missing cursor position falls back to Vector2.Zero, so the circle is then
                // drawn at the pixel origin converted to DIU.
                m = (Vector2)EyeTrackingScreenProvider.TrackedScreen.PixelToDiu((System.Windows.Point)(_cursorPositionManager.CurrentPosition ?? Vector2.Zero));
                // Holds a single point, the gaze position, so the loop below draws one 2-unit dot.
                l = new List<Vector2>
                    {
                        _gaze.LastLightlyFiltered.ToVector2()
                    };
                // Copying the history means the enumeration below is not affected if the
                // analyzer's history changes during drawing.
                lmm = new List<TimeContainer<Tobii.Common.Input.EventArguments.MouseMoveEventArgs>>(_mouseManager.MouseMoveEventHistory);
            }

            var blackPen = new Pen(Brushes.Black, 0);
            var cursorHistoryPen = new Pen(Color(192, 64, 64, 64), 1);
            var deadZonePen = new Pen(Brushes.LightGray, 1);

            // A 10-wide green outline marks the standby state; otherwise the zero-width black pen
            // is used.
            var mboxpen = MotionTeleportBehavior.IsStandingByForTeleport()
                ? new Pen(Brushes.Green, 10)
                : blackPen;

            // Used as both the X and Y radius, so the dead zone is drawn as a circle centred on
            // the cursor.
            int drawDeadZoneRadius = MotionTeleportBehavior.CalculateDeadzoneRadius();

            g.DrawEllipse(
                Color(128, 255, 0, 0),
                mboxpen,
                Point(m.X, m.Y),
                drawDeadZoneRadius, drawDeadZoneRadius);

            foreach (var point in l)
            {
                Vector2 mpoint = (Vector2)EyeTrackingScreenProvider.TrackedScreen.PixelToDiu((System.Windows.Point)point);
                g.DrawEllipse(
                    Color(255, 0, 0, 0),
                    blackPen,
                    (System.Windows.Point)mpoint,
                    2, 2);
            }

            // The gaze point is drawn again as a larger 5-unit marker, and px is reused for the
            // distance label.
            Vector2 px = (Vector2)EyeTrackingScreenProvider.TrackedScreen.PixelToDiu((System.Windows.Point)_gaze.LastLightlyFiltered.ToVector2());
            g.DrawEllipse(
                Color(255, 0, 0, 0),
                blackPen,
                Point(px.X, px.Y),
                5, 5);

            // Draw a line to represent the recent mouse movements.
            if (lmm.Count > 4)
            {
                // Only reached with more than four samples. lastPoint starts at the first sample,
                // so the first segment has zero length and each later segment joins consecutive
                // samples.
                Vector2 lastPoint = (Vector2)EyeTrackingScreenProvider.TrackedScreen.PixelToDiu((System.Windows.Point)lmm[0].Object.Data.CurrentPositionPx);

                // ConvertAll unwraps each TimeContainer, so the timestamps are not used for
                // drawing.
                foreach (var point in lmm.ConvertAll(X => X.Object))
                {
                    Vector2 currentPoint = (Vector2)EyeTrackingScreenProvider.TrackedScreen.PixelToDiu((System.Windows.Point)point.Data.CurrentPositionPx);
                    g.DrawLine(cursorHistoryPen,
                               Point(currentPoint.X, currentPoint.Y),
                               Point(lastPoint.X, lastPoint.Y));

                    lastPoint = currentPoint;
                }
            }

            // my is the ruler's offset below the cursor and mw its width. With mw = 100, the ruler
            // spans m.X - 50 to m.X + 50, with 10-unit end ticks and a 5-unit centre tick.
            int my = 50;
            int mw = 100;

            g.DrawLine(deadZonePen,
                       Point(m.X - mw / 2, m.Y + my),
                       Point(m.X + mw / 2, m.Y + my));
            g.DrawLine(deadZonePen,
                       Point(m.X, m.Y + my),
                       Point(m.X, m.Y + my - 5));
            g.DrawLine(deadZonePen,
                       Point(m.X - mw / 2, m.Y + my),
                       Point(m.X - mw / 2, m.Y + my - 10));
            g.DrawLine(deadZonePen,
                       Point(m.X + mw / 2, m.Y + my),
                       Point(m.X + mw / 2, m.Y + my - 10));

            // Shows the held-button count in red when it is above zero, otherwise in light grey.
            g.DrawText(
                Text(string.Format("DC: {0}", buttonCount),
                         10, buttonCount > 0 ? Brushes.Red : Brushes.LightGray),
                Point(m.X - mw / 2, m.Y + 15 + my));

            if (_mouseManager.WasScrollWheelRecentlyUsed())
            {
                g.DrawText(
                    Text("WL",
                         10, Brushes.Red),
                    Point(m.X - mw / 2 + 5 + 30, m.Y + 15 + my));
            }

            // Cursor-to-gaze distance in DIU, truncated to int; e.g. cursor (100,100) and gaze
            // (130,140) give 50.
            int dist = (int)Vector2.Distance(m, px);
            g.DrawText(
                Text("Dist: " + dist, 10, Brushes.LightGray),
                Point(m.X - mw / 2, m.Y + 30 + my));
            // This label is drawn on every render, regardless of state.
            g.DrawText(
                Text("AWAY",
                     10, Brushes.Gray),
                Point(m.X - mw / 2 + 5 + 60, m.Y + 30 + my));

            // Shows CP when JustTeleported returns true, otherwise VP.
            var movement = _mouseManager.JustTeleported() ? "CP" : "VP";
            g.DrawText(Text(movement, 10, Brushes.LightGray), Point(m.X - mw / 2, m.Y + 45 + my));
        }

        /// <summary>
        /// Returns 0 to 2, counting only the left and right buttons.
        /// </summary>
        private int GetButtonCount()
        {
            int blocks = 0;

            if (_mouseButtonsStateProvider.IsLeftButtonHeld())
            {
                blocks++;
            }

            if (_mouseButtonsStateProvider.IsRightButtonHeld())
            {
                blocks++;
            }

            return blocks;
        }
    }
}
