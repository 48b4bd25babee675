/*
 * Window geometry, actual rendered size and native handle needed to position a foveated window.
 */
using System;

namespace Tobii.Experience.Streaming.Actions.FoveatedPrivacy
{
    interface IFoveatedWindow
    {
        double ActualWidth { get; }
        double ActualHeight { get; }
        double Left { get; set; }
        double Top { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        IntPtr Handle { get; }
    }
}
