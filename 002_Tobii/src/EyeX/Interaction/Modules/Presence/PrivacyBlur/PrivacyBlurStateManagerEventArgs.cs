/*
 * Event argument types: one carries the reason for a blur state change, the other a read-only
 * string key fixed at construction.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
    public class BlurStateChangedEventArgs : EventArgs
    {
        public BlurStateChangedReason Reason { get; set; }
    }

    public class StatisticsKeyEventArgs : EventArgs
    {
        public StatisticsKeyEventArgs(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
