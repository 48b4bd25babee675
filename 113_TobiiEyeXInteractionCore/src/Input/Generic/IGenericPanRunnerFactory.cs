using System;
using Tobii.EyeX.Interaction.Core.Input.Runners;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Generic
{
    /// <summary>
    /// Creates the pan runner that scrolls a window the way its application's scroll profile
    /// says.
    /// </summary>
    public interface IGenericPanRunnerFactory
    {
        GenericPanRunner Create(Vector2 gazePoint, Rectangle bounds, IntPtr hwnd, bool gazeBasedScroll = true, bool controlKeyModifier = false);

        IPanRunner CreateRunnerFromPanMethod(PanMethod panMethod, Vector2 gazePoint, Rectangle bounds, bool gazeBasedScroll, bool controlKeyModifier);
    }
}
