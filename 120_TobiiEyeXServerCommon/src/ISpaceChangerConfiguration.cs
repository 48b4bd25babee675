using System;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// Lets the screen bounds and display size be replaced by values supplied through the given
    /// delegates.
    /// </summary>
    public interface ISpaceChangerConfiguration
    {
        /// <summary>
        /// Overrides screen bounds with values specified in file relative to the current directory.
        /// </summary>
        /// <param name="getScreenBounds">Calculates screen bounds with euqal or bigger area than coordinate system origin.</param>
        void OverrideScreenBounds(Func<Rectangle> getScreenBounds);

        /// <summary>
        /// Overrides display size with values specified in file relative to the current directory.
        /// </summary>
        /// <param name="getDisplaySize">Calculates display size of the device.</param>
        void OverrideDisplaySize(Func<Size> getDisplaySize);
    }
}
