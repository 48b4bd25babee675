/*
 * Creates device status behaviors, either bare or carrying a status and the default eye tracker
 * screen bounds inside an anonymous object that the interaction object factory turns into the
 * behavior.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Foundation
{
    public class EyeTrackingDeviceStatusBehavior : Behavior
    {
        public static EyeTrackingDeviceStatusBehavior Create()
        {
            return new EyeTrackingDeviceStatusBehavior();
        }

        /// <summary>
        /// Bounds are converted from edges to origin and size: left 100, top 50, right 1380 and
        /// bottom 770 give X 100, Y 50, Width 1280 and Height 720.
        /// </summary>
        public static EyeTrackingDeviceStatusBehavior Create(EyeTrackingDeviceStatus status, Rectangle defaultEyeTrackerScreenBounds)
        {
            return InteractionObjectFactory.CreateObject<EyeTrackingDeviceStatusBehavior>(new
            {
                Data = new
                {
                    Status = status,
                    DefaultEyeTrackerScreenBounds = new
                    {
                        X = defaultEyeTrackerScreenBounds.Left,
                        Y = defaultEyeTrackerScreenBounds.Top,
                        Width = defaultEyeTrackerScreenBounds.Right - defaultEyeTrackerScreenBounds.Left,
                        Height = defaultEyeTrackerScreenBounds.Bottom - defaultEyeTrackerScreenBounds.Top
                    },
                }
            });
        }
    }
}
