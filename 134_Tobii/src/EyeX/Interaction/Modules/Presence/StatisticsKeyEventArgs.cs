/*
 * Event arguments holding one statistics key string, set at construction and read-only afterwards.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class StatisticsKeyEventArgs : EventArgs
    {
        public string Key { get; }
        public StatisticsKeyEventArgs(string key)
        {
            Key = key;
        }
    }
}
