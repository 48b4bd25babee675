using System;
using Tobii.Tech.NETCommon.Input.Mouse;

namespace Tobii.Tech.NETCommon.Input.EventArguments
{
    public class MouseMoveEventArgs : EventArgs
    {
        public MouseMoveEventArgs(MouseMoveData data)
        {
            Data = data;
        }

        public MouseMoveData Data { get; private set; }
    }
}
