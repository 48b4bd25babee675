/*
 * Contract for one screen whose brightness can be read, set with cancellation, or animated from an
 * IAnimatedBrightness, and saved to and restored from a nullable restore point. It is disposable
 * and equatable, so screen instances can be compared with each other.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IDimmableScreen : IDisposable, IEquatable<IDimmableScreen>
    {
        string DeviceName { get; }
        IEnumerable<string> DeviceInstancePaths { get; }
        string IdForLogging { get; }
        bool Active { get; set; }
        double GetCurrentBrightness();
        Task SetBrightness(double brightness, CancellationToken token);
        Task AnimateBrightness(IAnimatedBrightness animatedBrightness);
        void CreateRestorePoint();
        Task<bool> RestoreBrightness();
        void ResetStoredBrightness();

        double? RestorePoint { get; set; }
    }
}
