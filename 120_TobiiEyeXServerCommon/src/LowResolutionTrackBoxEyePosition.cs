/*
 * Holds the left and right eye positions and which eyes were detected, and flattens them into a
 * property bag with one entry per member.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Server.Common
{
    public class LowResolutionTrackBoxEyePosition : IPropertyBagConvertible
    {
        public Vector2 Left { get; set; }
        public Vector2 Right { get; set; }
        public EyeConfiguration DetectedEyes { get; set; }

        public IPropertyBag ConvertToPropertyBag()
        {
            PropertyBagBuilder builder = new PropertyBagBuilder();
            builder.Add("Left", Left);
            builder.Add("Right", Right);
            // The eye configuration is stored as its name string, not as the enum value.
            builder.Add("DetectedEyes", DetectedEyes.ToString(), typeof(string));
            return builder.Build();
        }
    }
}
