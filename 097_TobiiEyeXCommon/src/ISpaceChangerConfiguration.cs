namespace Tobii.EyeX.Common
{
    using System;
    using Tobii.Tech.NETCommon.Mathematics;

    /// <summary>
    ///     Configurate screen space changer
    /// </summary>
    public interface ISpaceChangerConfiguration
    {
        /// <summary>
        ///     Sets custom screen bounds function
        /// </summary>
        /// <param name="getScreenBounds">Screen bounds function</param>
        void OverrideScreenBounds(Func<Rectangle> getScreenBounds);

        /// <summary>
        ///     Sets custom display size function
        /// </summary>
        /// <param name="getDisplaySize">Display size function</param>
        void OverrideDisplaySize(Func<Size> getDisplaySize);
    }
}
