/*
 * Public entry point that exposes the dim, privacy and virtual camera features and the face ID
 * enrollment handler as read-only properties.
 */
#nullable enable
using Tobii.Experience.Streaming.Domain.CommandInterfaces.FaceIdEnrollment;
using Tobii.Experience.Streaming.Domain.Features;

namespace Tobii.Experience.Streaming.Api
{
    public interface IFeatureApi
    {
        IDimFeature      DimFeature      { get; }
        IPrivacyFeature PrivacyFeature { get; }
        IVirtualCameraFeature VirtualCameraFeature { get; }
        IFaceIdEnrollmentHandler FaceIdEnrollmentHandler { get; }
    }
}
