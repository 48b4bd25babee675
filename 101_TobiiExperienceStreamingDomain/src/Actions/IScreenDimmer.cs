/*
 * Contract for dimming across screens: Start takes restoration data and Stop ends the session; in
 * between, Dim, Undim and Reset change brightness using configurable fade durations. Events report
 * overall and per-screen completion, and an async event reports screen changes.
 */
using Microsoft.VisualStudio.Threading;
using System;
using System.Threading.Tasks;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public interface IScreenDimmer : IDisposable
    {
        event EventHandler<BrightnessChangeEventArgs> BrightnessChangeFinished;
        event EventHandler<ScreenBrightnessChangeEventArgs> BrightnessScreenChangeFinished;        
        event AsyncEventHandler ScreensChanged;

        Task<bool> Dim();
        Task<bool> Undim();
        Task Reset();
        TimeSpan FadeInDuration { get; set; }
        TimeSpan FadeOutDuration { get; set; }

        Task<bool> Start(BrightnessRestorationData brightnessRestorePoints);
        Task<bool> Stop();
    }
}
