using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Server.Common
{
    /// <summary>
    /// Interface for providers of information concerning the geometry of the display.
    /// </summary>
    public interface IConfigurationGeometryProvider
    {
        /// <summary>Tries to get the current display geometry.</summary>
        /// <param name="screenBounds">
        /// If successful, the screen bounds of the primary display. 
        /// If unsuccessful, <see cref="Rectangle.Empty"/> is returned.
        /// </param>
        /// <param name="displaySize">
        /// If successful, the size of the primary display. 
        /// If unsuccessful, <see cref="Size.Empty"/> is returned.
        /// </param>
        /// <returns>False if the method failed, otherwise true.</returns>
        bool TryGetGeometry(out Rectangle screenBounds, out Size displaySize);
    }
}
