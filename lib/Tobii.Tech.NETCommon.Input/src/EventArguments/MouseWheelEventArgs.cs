using System;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.EventArguments
{
    public class MouseWheelEventArgs : EventArgs
    {
        public MouseWheelEventArgs(MouseWheelData data)
        {
            Data = data;
        }

        public MouseWheelData Data { get; private set; }
    }
}
