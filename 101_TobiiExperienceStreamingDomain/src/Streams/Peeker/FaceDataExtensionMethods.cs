/*
 * Builds a WPF Rect from a face's position and size, and classifies a face by its Distance: below
 * 900 it is NotPeeker, above 1000 it is Peeker, and from 900 to 1000 inclusive it is NotSure.
 */
using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Experience.Streaming.Domain.Streams.Peeker;
public static class FaceDataExtensionMethods
{
    private static readonly int _peekerRoleUserThreshold = 900;
    private static readonly int _peekerRolePeekerThreshold = 1000;
    public static Rect ToRect(this FaceData face)
    {
        return new Rect(face.X, face.Y, face.Width, face.Height);
    }

    public static PeekerRole ToPeekerRole(this FaceData face)
    {
        var distanceAway = face.Distance;
        if (distanceAway < _peekerRoleUserThreshold)
        {
            return PeekerRole.NotPeeker;
        }
        if (distanceAway > _peekerRolePeekerThreshold)
        {
            return PeekerRole.Peeker;
        }
        return PeekerRole.NotSure;
    }
}
