/*
 * Event data pointing at the live InputHistory, not a snapshot of it.
 */
using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public class InputHistoryEventArgs : EventArgs
    {
        public InputHistory History { get; private set; }

        public InputHistoryEventArgs(InputHistory data)
        {
            History = data;
        }
    }
}
