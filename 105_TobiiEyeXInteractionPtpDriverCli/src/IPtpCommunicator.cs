/*
 * Contract for a driver session: it raises an event per detected gesture, starts and stops
 * detection with timing and drag thresholds, flushes, switches recognizer mode, and is disposed to
 * release the driver.
 */
using System;
using Tobii.EyeX.Interaction.PtpDriverClient.DriverContract;

namespace Tobii.EyeX.Interaction.PtpDriverClient
{
    public interface IPtpCommunicator : IDisposable
    {
        event EventHandler<GestureData> GestureDetected;
        void StartGestureDetection(int currentUserDoubleClickTimedMs, int oneFingerHeldThresholdMs, double twoFingerDragDistanceThresholdMm, double twoFingerDragVelocityThresholdMmPerSecond);
        void StopGestureDetection();
        void Flush();
        void SetMode(GestureRecognizerMode mode);
    }
}
