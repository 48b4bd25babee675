/*
 * Forwards gaze trace display calls to the static GazeNativeInterop layer. Each method catches and
 * logs any exception, so a native failure never reaches the caller, including the repeated Update
 * calls from EyeTouchVisualization's loop. ShowAt and MoveTo both refresh the screen bounds from
 * the device bounds before adding a point, and only ShowAt also makes the trace visible.
 */
using System;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.TrackingDevice.GazeTrace;

namespace Tobii.EyeX.Interaction.Core.Visualizers
{
    public class GazeTraceVisualization : IGazeTraceVisualization
    {
        public void Initialize()
        {
            try
            {
                this.LogInfo("Starting up GazeNative visualization");
                // The fixed parameters below are applied only if Initialize returns normally; if
                // it throws, none are set and the error is logged.
                GazeNativeInterop.Initialize();
                GazeNativeInterop.Trail = 0.05f;
                GazeNativeInterop.Decay = 0.9f;
                GazeNativeInterop.Size = 0.075f;
                GazeNativeInterop.Strength = 5f;
            }
            catch (Exception e)
            {
                this.LogError("Gaze trace visualization initialisation failed", e);
            }
        }

        public void ShowAt(Vector2 position, ScreenInformation screenInformation)
        {
            try
            {
                // Bounds are truncated to whole pixels by the casts, for example 1919.6 becomes
                // 1919. They are resent on every call, so a change of screen takes effect
                // immediately.
                GazeNativeInterop.SetScreenBounds((int)screenInformation.DeviceBounds.Left, (int)screenInformation.DeviceBounds.Top, (int)screenInformation.DeviceBounds.Width, (int)screenInformation.DeviceBounds.Height);
                GazeNativeInterop.Show();
                // The point is truncated toward zero, so 10.9 becomes 10.
                GazeNativeInterop.AddGazePoint((int)position.X, (int)position.Y);
            }
            catch (Exception e)
            {
                this.LogError("Unable to show gaze trace visualisation", e);
            }
        }

        public void Hide()
        {
            try
            {
                GazeNativeInterop.Hide();
            }
            catch (Exception e)
            {
                this.LogError("An attempt to hide gaze trace visualisation failed", e);
            }
        }

        public void MoveTo(Vector2 position, ScreenInformation screenInformation)
        {
            try
            {
                GazeNativeInterop.SetScreenBounds((int)screenInformation.DeviceBounds.Left, (int)screenInformation.DeviceBounds.Top, (int)screenInformation.DeviceBounds.Width, (int)screenInformation.DeviceBounds.Height);
                // Same as ShowAt except that Show is not called.
                GazeNativeInterop.AddGazePoint((int)position.X, (int)position.Y);
            }
            catch (Exception e)
            {
                this.LogError("Error while trying to move gaze trace visualisation", e);
            }
        }

        public void Update()
        {
            try
            {
                // EyeTouchVisualization calls this about every 12 ms, so a repeating native
                // failure is logged on every call.
                GazeNativeInterop.Update();
            }
            catch (Exception e)
            {
                this.LogError("gaze trace visualisation update failed", e);
            }
        }
    }
}
