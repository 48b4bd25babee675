/*
 * Event arguments that carry a single command value of any type to event handlers.
 */
using System;
namespace Tobii.EyeX.Server.Common
{
    public sealed class CommandEventArg<T> : EventArgs
    {
        public CommandEventArg(T command)
        {
            Command = command;
        }
        public T Command { get; private set; }
    }
}
