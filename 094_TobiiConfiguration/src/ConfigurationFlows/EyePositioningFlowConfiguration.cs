/*
 * Immutable pair of the tracker URL and the pixel screen bounds used to place the eye positioning
 * window. ToString puts each value on its own line after the default type text.
 */
using System.Text;
using Tobii.Configuration.Common.EyeTrackerConnection;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.ConfigurationFlows
{
    public class EyePositioningFlowConfiguration
    {
        public EyePositioningFlowConfiguration(EyeTrackerUrl eyeTrackerUrl, Rectangle screenBounds)
        {
            EyeTrackerUrl = eyeTrackerUrl;
            ScreenBoundsPixels = screenBounds;
        }

        public EyeTrackerUrl EyeTrackerUrl { get; }
        public Rectangle ScreenBoundsPixels { get; }

        public override string ToString()
        {
            var stringBuilder = new StringBuilder();

            // object.ToString gives the type name, and no line break is added before the first
            // AppendLine text.
            stringBuilder.Append(base.ToString());
            stringBuilder.AppendLine($"EyeTrackerUrl:  {EyeTrackerUrl}");
            stringBuilder.AppendLine($"ScreenBoundsPixels:  {ScreenBoundsPixels}");

            return stringBuilder.ToString();
        }
    }
}
