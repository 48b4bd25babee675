using System;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.EventArguments
{
    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(KeyData data)
        {
            Data = data;
        }

        public KeyData Data { get; private set; }
    }
}
