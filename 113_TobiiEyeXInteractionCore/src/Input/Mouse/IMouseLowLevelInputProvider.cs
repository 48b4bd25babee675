/*
 * Publishes raw mouse input data through a NewInput event.
 */
using System;
using Tobii.Tech.NETCommon.Input.RawInput;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public interface IMouseLowLevelInputProvider
    {
        event EventHandler<RawMouseInputDataEventArgs> NewInput;
    }
}
