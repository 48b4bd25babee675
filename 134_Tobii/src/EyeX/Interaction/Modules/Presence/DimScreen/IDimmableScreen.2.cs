/*
 * Declares a screen whose brightness can be read, set cancellably and restored from a saved point,
 * plus a factory that builds one from screen information.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Presence.DimScreen
{
    public interface IDimmableScreenFactory
    {
        IDimmableScreen Create(ref ScreenInformation screen);
    }

    public interface IDimmableScreen : IDisposable
    {
        string DeviceName { get; }
        IEnumerable<string> DeviceInstancePaths { get; }
        string IdForLogging { get; }
        double GetCurrentBrightness();
        /// <summary>
        /// The token lets a caller ask an ongoing brightness change to stop.
        /// </summary>
        void SetBrightness(double brightness, CancellationToken token);
        void CreateRestorePoint();
        void RestoreBrightness();
    }
}
