/*
 * Raises WindowForegrounded, with event details, when a window comes to the foreground.
 */
using System;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Core.ForegroundManager
{
    public interface IForegroundWindowDetector
    {
        event EventHandler<WindowForegroundedEventArgs> WindowForegrounded;
    }
}
