/*
 * Event data pairing a window id string with an unsigned event code, both set by the constructor
 * and still writable afterwards.
 */
using System;

namespace Tobii.EyeX.Mediation
{
    [System.Diagnostics.DebuggerStepThrough]
    public class WindowRemovedEventArgs : EventArgs
    {
        public WindowRemovedEventArgs(uint eventCode, string windowId)
        {
            WindowId = windowId;
            EventCode = eventCode;
        }

        public uint EventCode { get; set; }

        public string WindowId { get; set; }
    }
}
