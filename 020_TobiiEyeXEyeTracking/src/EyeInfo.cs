using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// One eye of a gaze sample: gaze point on the display (normalized and in mm from the screen
    /// centre) and eye position (normalized in the track box and in mm from the screen centre).
    /// </summary>
    public sealed class EyeInfo : IPropertyBagConvertible
    {
        public EyeInfo(Vector2 gazePointOnDisplayNormalized, Vector3 gazePointFromScreenCenterMM,
            Vector3 eyePositionInTrackBoxNormalized, Vector3 eyePositionFromScreenCenterMM)
        {
            GazePointOnDisplayNormalized = gazePointOnDisplayNormalized;
            GazePointFromScreenCenterMM = gazePointFromScreenCenterMM;
            EyePositionInTrackBoxNormalized = eyePositionInTrackBoxNormalized;
            EyePositionFromScreenCenterMM = eyePositionFromScreenCenterMM;
        }

        public Vector2 GazePointOnDisplayNormalized { get; }

        public Vector3 GazePointFromScreenCenterMM { get; }

        public Vector3 EyePositionInTrackBoxNormalized { get; }

        public Vector3 EyePositionFromScreenCenterMM { get; }

        public IPropertyBag ConvertToPropertyBag()
        {
            var propertyBagBuilder = new PropertyBagBuilder();
            propertyBagBuilder.Add("GazePointOnDisplayNormalized", GazePointOnDisplayNormalized);
            propertyBagBuilder.Add("GazePointFromScreenCenterMM", GazePointFromScreenCenterMM);
            propertyBagBuilder.Add("EyePositionInTrackBoxNormalized", EyePositionInTrackBoxNormalized);
            propertyBagBuilder.Add("EyePositionFromScreenCenterMM", EyePositionFromScreenCenterMM);
            return propertyBagBuilder.Build();
        }

        public static EyeInfo FromPropertyBag(IPropertyBag propertyBag)
        {
            return new EyeInfo(propertyBag.GetValue<Vector2>("GazePointOnDisplayNormalized"),
                propertyBag.GetValue<Vector3>("GazePointFromScreenCenterMM"),
                propertyBag.GetValue<Vector3>("EyePositionInTrackBoxNormalized"),
                propertyBag.GetValue<Vector3>("EyePositionFromScreenCenterMM"));
        }
    }
}
