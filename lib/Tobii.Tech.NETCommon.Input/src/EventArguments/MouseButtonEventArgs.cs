using System;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.EventArguments
{
    public class MouseButtonEventArgs : EventArgs
    {
        public MouseButtonEventArgs(MouseButtonData data)
        {
            Data = data;
        }

        public MouseButtonData Data { get; private set; }
    }
}
